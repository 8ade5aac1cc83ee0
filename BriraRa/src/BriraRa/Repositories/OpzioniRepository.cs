/*
 * Manages Opzione rows, which are matched on Azienda, Fam, Username, Dispositivo, Ambito, Area and
 * Nome. Create, Update and Delete also set the sync status of syncable entities, and for those
 * Delete becomes a flagged update. GetId looks up a single exact row id. The two GetAll overloads
 * load every row whose columns equal the given values or are blank, NULL or, for Azienda, 0.
 */
using One.Common.Entities;
using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class OpzioniRepository : OneRepository<Opzione, long>
	{
		public OpzioniRepository(OneStorage storage) : base(storage) { }


		public override void Create(Opzione entity)
		{
			entity.DataIns = DateTime.Now;
			entity.UidIns = storage.LoginUsername;
			entity.DataMod = entity.DataIns;
			entity.UidMod = entity.UidIns;
			entity.Guid = Guid.NewGuid();

			// Syncable options start as NuovoRecord with SynData cleared. base.Create then applies
			// OneRepository's Guid and audit stamping.
			if (entity is ISyncableEntity)
			{
				((ISyncableEntity)entity).SynRec = SyncRecordStatus.NuovoRecord;
				((ISyncableEntity)entity).SynData = null;
			}

			base.Create(entity);
		}

		public override int Update(Opzione entity)
		{
			entity.DataMod = DateTime.Now;
			entity.UidMod = storage.LoginUsername;
			// Syncable options are marked RecordModificato with SynData cleared. base.Update then
			// restamps DataMod and UidMod as well.
			if (entity is ISyncableEntity)
			{
				((ISyncableEntity)entity).SynRec = SyncRecordStatus.RecordModificato;
				((ISyncableEntity)entity).SynData = null;
			}

			return base.Update(entity);
		}

		public override int Delete(Opzione entity)
		{
			int res = 0;
			// Syncable options are kept rather than removed: they are flagged RecordCancellato,
			// SynData is cleared, the row is saved through base.Update and its count is returned.
			// Other entities go to base.Delete.
			if (entity is ISyncableEntity)
			{
				((ISyncableEntity)entity).SynRec = SyncRecordStatus.RecordCancellato;
				((ISyncableEntity)entity).SynData = null;
				res = base.Update(entity);
			}
			else
				res = base.Delete(entity);

			return res;
		}

		public long GetId(short codAz, string fam, string username, string area, string dispositivo, string ambito, string nome)
		{
			// FunctionIsNull maps NULL columns to '', so a blank argument matches both NULL and
			// empty values in Username, Dispositivo, Ambito and Area.
			string where = storage.DataProvider.FunctionIsNull("Username", "''") + " = " + username.ToSql();
			// Only "" is turned into "One", while GetAll also defaults null and uses "one". Rows
			// whose Fam is NULL or blank match any fam.
			if (fam == "")
				fam = "One";
			where += string.Format(" AND (Fam = {0} OR " + storage.DataProvider.FunctionIsNull("Fam", "''") + " = '')", fam.ToSql());
			where += " AND " + storage.DataProvider.FunctionIsNull("Dispositivo", "''") + " = " + dispositivo.ToSql();
			where += " AND " + storage.DataProvider.FunctionIsNull("Ambito", "''") + " = " + ambito.ToSql();
			where += " AND " + storage.DataProvider.FunctionIsNull("Area", "''") + " = " + area.ToSql();
			where += " AND Nome = " + nome.ToSql();
			where += " AND Azienda = " + ((int)codAz).ToSql();

			// Only the first row the database returns is used, and no ORDER BY chooses between,
			// for example, a blank-Fam match and a named-Fam match.
			string cmdTxt = storage.DataProvider.AddClauseLimit(1, "SELECT Id FROM Opzioni WHERE " + where);

			return storage.ExecuteScalar<long>(cmdTxt, 0);
		}

		/// <summary>
		/// Loads every option whose Nome is key followed by a dot and anything else: key "K"
		/// matches "K.a" and "K.b.c" but not "Ka".
		/// </summary>
		public IEnumerable<Opzione> GetAll(short azienda, string fam, string key, string ambito)
		{
			List<Opzione> entities = new List<Opzione>();

			try
			{
				var meta = queryBuilder.GetEntityMetadata(typeof(Opzione));

				var cmd = queryBuilder.GetSelectCommand(storage, typeof(Opzione), WhereClauseTypes.None);
				cmd.CommandText += " WHERE " + "(Azienda = @Azienda OR Azienda IS NULL OR Azienda = 0) AND Nome Like @Nome";
				cmd.AddParameter("Nome", DbType.String);
				cmd.AddParameter("Azienda", DbType.Int16);

				// This indexing finds the parameter only if the company key property is named
				// Azienda, like the parameter added above.
				cmd.Parameters[meta.CompanyKeyProperty.Name].Value = azienda;
				cmd.Parameters["Nome"].Value = key + ".%";

				// A null or empty fam becomes "one" and is inlined with ToSql instead of being
				// passed as a parameter.
				if (string.IsNullOrEmpty(fam))
					fam = "one";

				cmd.CommandText += string.Format(" AND (Fam = '' OR Fam = {0} OR Fam IS NULL)", fam.ToSql());
				cmd.CommandText += " AND (Ambito = @Ambito OR Ambito = '' OR Ambito IS NULL)";
				cmd.AddParameter("Ambito", DbType.String);
				// A null ambito is sent as "", so it matches only rows whose Ambito is blank or
				// NULL.
				cmd.Parameters["Ambito"].Value = ambito ?? "";

				LoadEntityContext context = null;
				// The second callback builds the LoadEntityContext that the row callback reads, so
				// ExecuteReader must run it before the first row.
				storage.ExecuteReader(cmd,
					delegate (IDataReader reader)
					{
						Opzione entity = (Opzione)Activator.CreateInstance(typeof(Opzione));
						// EndInit is in a finally block, so the entity leaves its init phase even
						// when LoadProperties throws. Any exception reaching the outer try is
						// rethrown as a ReadEntityException for Opzione.
						BeginInit(entity);

						try
						{
							LoadProperties(entity, context);
						}
						finally
						{
							EndInit(entity);
						}

						entities.Add(entity);
					},
					delegate (IDataReader reader)
					{
						context = new LoadEntityContext(typeof(Opzione), reader, meta);
					});

				return entities;
			}
			catch (Exception ex)
			{
				throw new ReadEntityException(typeof(Opzione), ex);
			}
		}

		/// <summary>
		/// Uses the same filters as the overload above, but Nome must be like key.optionName; for
		/// example, "K" and "x" give "K.x". Several rows can still come back, one for each matching
		/// Azienda, Fam and Ambito level.
		/// </summary>
		public IEnumerable<Opzione> GetAll(short azienda, string fam, string key, string optionName, string ambito)
		{
			List<Opzione> entities = new List<Opzione>();

			try
			{
				var meta = queryBuilder.GetEntityMetadata(typeof(Opzione));

				var cmd = queryBuilder.GetSelectCommand(storage, typeof(Opzione), WhereClauseTypes.None);
				cmd.CommandText += " WHERE " + "(Azienda = @Azienda OR Azienda IS NULL OR Azienda = 0) AND Nome Like @Nome";
				cmd.AddParameter("Nome", DbType.String);
				cmd.AddParameter("Azienda", DbType.Int16);

				cmd.Parameters[meta.CompanyKeyProperty.Name].Value = azienda;
				cmd.Parameters["Nome"].Value = key + "." + optionName;

				if (string.IsNullOrEmpty(fam))
					fam = "one";

				cmd.CommandText += string.Format(" AND (Fam = '' OR Fam = {0} OR Fam IS NULL)", fam.ToSql());
				cmd.CommandText += " AND (Ambito = @Ambito OR Ambito = '' OR Ambito IS NULL)";
				cmd.AddParameter("Ambito", DbType.String);
				cmd.Parameters["Ambito"].Value = ambito ?? "";

				LoadEntityContext context = null;
				storage.ExecuteReader(cmd,
					delegate (IDataReader reader)
					{
						Opzione entity = (Opzione)Activator.CreateInstance(typeof(Opzione));
						BeginInit(entity);

						try
						{
							LoadProperties(entity, context);
						}
						finally
						{
							EndInit(entity);
						}

						entities.Add(entity);
					},
					delegate (IDataReader reader)
					{
						context = new LoadEntityContext(typeof(Opzione), reader, meta);
					});

				return entities;
			}
			catch (Exception ex)
			{
				throw new ReadEntityException(typeof(Opzione), ex);
			}
		}

	}
}
