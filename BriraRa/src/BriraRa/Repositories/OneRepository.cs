/*
 * Base for the app's repositories. It passes the storage's company code to the One Repository
 * base. Create gives each entity a new Guid, and both Create and Update stamp the insert and
 * modify date and user fields before delegating.
 */
using One.Common.Entities;
using One.Core.Data;
using One.Repositories;
using System;

namespace BriraRa.Repositories
{
	public abstract class OneRepository<TEntity, TKey> : Repository<TEntity, TKey>
		where TEntity: OneEntity
	{
		public OneRepository(OneStorage storage) : base(storage, storage.CodAz)
		{ }

		#region Methods

		public override void Create(TEntity entity)
		{
			entity.Guid = Guid.NewGuid();
			UpdateAuditFields(entity);
			base.Create(entity);
		}

		public override int Update(TEntity entity)
		{
			UpdateAuditFields(entity);
			return base.Update(entity);
		}
		
		protected virtual void UpdateAuditFields(TEntity entity)
		{
			string loginName = storage.LoginUsername ?? "(null)";
			// A null login is stored as "(null)", and longer names are cut to their first 20
			// characters.
			if (loginName.Length > 20) loginName = loginName.Substring(0, 20);

			// Entities that don't exist yet get both the insert and the modify stamps; existing
			// ones get only the modify stamps.
			if (!entity.Exists)
			{
				entity.DataIns = entity.DataMod = DateTime.Now;
				entity.UidIns = entity.UidMod = loginName;
			}
			else
			{
				entity.DataMod = DateTime.Now;
				entity.UidMod = loginName;
			}
		}
		#endregion
	}
}
