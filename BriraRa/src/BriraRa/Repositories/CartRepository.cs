/*
 * Persists a cart by acting on its associated document: create, update and delete are each passed
 * to a new DocumentiRepository built on this repository's storage. Each operation first requires
 * Cart.Documento to be set.
 */
using System;
using One.Repositories;
using BriraRa.Entities;
using One.Core;

namespace BriraRa.Repositories
{
	public class CartRepository : OneRepository<Cart, string>
	{
		public event EventHandler<MessageEventArgs> DisplayMessage;

		public CartRepository(OneStorage storage) : base(storage)
		{
		}

		#region IDataEntityAdapter<Cart> members

		/// <summary>
		/// Falls back to Update when the document already exists.
		/// </summary>
		public override void Create(Cart entity)
		{
			EnsureCartHasDocument(entity);
			DocumentiRepository docRepos = new DocumentiRepository((OneStorage)storage);
			if (!entity.Documento.Exists)
				docRepos.Create(entity.Documento);
			else
				docRepos.Update(entity.Documento);
		}

		/// <summary>
		/// Count is 1 after a create, otherwise whatever the document update reports.
		/// </summary>
		public override int Update(Cart entity)
		{
			int count = 0;

			EnsureCartHasDocument(entity);
			DocumentiRepository docRepos = new DocumentiRepository((OneStorage)storage);
			if (!entity.Documento.Exists)
			{
				docRepos.Create(entity.Documento);
				count = 1;
			}
			else
				count = docRepos.Update(entity.Documento);
			return count;
		}

		public override int Delete(Cart entity)
		{
			EnsureCartHasDocument(entity);
			return new DocumentiRepository((OneStorage)storage).Delete(entity.Documento);
		}

		private void EnsureCartHasDocument(Cart entity)
		{
			if (entity.Documento == null)
				throw new ArgumentNullException(string.Format("Nessun documento associato al carrello"));
		}
		#endregion

		/// <summary>
		/// With no subscribers to DisplayMessage, nothing happens.
		/// </summary>
		protected virtual void OnDisplayMessage(MessageEventArgs e)
		{
			DisplayMessage?.Invoke(this, e);
		}
	}
}
