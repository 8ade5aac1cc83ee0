/*
 * Reads service calls: a list filtered by date, state and customer, the highest call number per
 * company and part, and a DataSet for printing one call. GetReportData assembles named tables for
 * the call, its job, the current agent, the customer, the document header and lines, and a
 * ReportOptions table. When there is no document, it adds empty DocTes and DocRig tables instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class ChiamateRepository : OneRepository<Chiamata, ChiamataKey>
	{
		/// <summary>
		/// Returns the single call row plus two derived columns the report needs; a null key yields
		/// null Az, Nr and PartId, so no rows match.
		/// </summary>
		DataTable GetTable(ChiamataKey key)
		{
			string tableName = "Chiamate";

			string query = "SELECT *";
			// HasAData is 0 when AData is null or falls in 1900, else 1; a null AData becomes
			// '1900-01-01', so year '1900' yields 0.
			query += ", CASE WHEN strftime('%Y', COALESCE(AData, '1900-01-01')) = '1900' THEN 0 ELSE 1 END as HasAData";
			// Nulls count as 0, e.g. 8 total and 2 unpaid hours give 6, and a null OreNonPag
			// leaves the full total.
			query += ", COALESCE(OreTotali,0) - COALESCE(OreNonPag,0) as OrePag";

			query += " FROM " + tableName;
			query += " WHERE Az = " + (key?.Az).ToSql();
			query += " AND Nr = " + (key?.Nr).ToSql();
			// Calls are numbered per PartId (the server's and each device's), so the part is in the key too.
			query += " AND PartId = @p0";

			using (var cmd = storage.CreateCommand(query, key?.PartId))
				return storage.Execute(cmd, tableName);
		}

		public ChiamateRepository(OneStorage storage) : base(storage)
		{
		}

		public IEnumerable<Chiamata> GetAll(DateTime fromDate, DateTime toDate, byte? statoChiamata = null, AnagKey anagKey = null)
		{
			using (var cmd = GetCommandSelectAll(codAz))
			{
				fromDate = fromDate.Date;
				// toDate becomes the next day's midnight and is compared with <, so all of toDate
				// is included: 10 May 15:30 becomes < 11 May 00:00.
				toDate = toDate.AddDays(1).Date;

				cmd.CommandText += $" AND Data >= {fromDate.ToSql()} AND Data < {toDate.ToSql()}";

				if (statoChiamata.HasValue)
				{
					cmd.CommandText += $" AND Stato = {statoChiamata.Value.ToSql()} ";
				}

				// The customer filter applies only with a non-empty type and a positive code; a
				// null anagKey skips it.
				if (!string.IsNullOrEmpty(anagKey?.Tipo) && anagKey.Cod > 0)
				{
					cmd.CommandText += $" AND AnaTipo = {anagKey.Tipo.ToSql()} AND AnaCod = {anagKey.Cod.ToSql()}";
				}

				// Highest call numbers first.
				cmd.CommandText += " ORDER BY Nr DESC";

				return GetAll(cmd);
			}
		}

		public int MaxNr(short az, string partId)
		{
			using (var cmd = storage.CreateCommand("SELECT Max(Nr) FROM Chiamate WHERE Az = @p0 AND PartId = @p1", az, partId))
			{
				return storage.ExecuteScalar<int>(cmd, 0);
			}
		}

		public DataSet GetReportData(Chiamata chiamata, Documento doc)
		{
			DataSet dataSet = new DataSet();
			// Every table here is read through Application.Current.One, not through this
			// instance's storage.
			DataTable chiamateTable = new ChiamateRepository(Application.Current.One).GetTable(chiamata.Key);

			dataSet.Tables.Add(chiamateTable);
			dataSet.Tables.Add(new CommesseRepository(Application.Current.One).GetTable(chiamata.Commessa?.Key));

			string query = "SELECT * FROM tbAgenti ";
			query += " WHERE Az = " + Application.Current.One.CodAz.ToSql();
			// The agent row is the current profile's agent, not one taken from the call.
			query += " AND Cod = " + Application.Current.CurrentProfile.CodAge.ToSql();
			DataTable temp = Application.Current.One.Execute(query, "tbAgenti");
			dataSet.Tables.Add(temp);

			query = "SELECT * FROM Anag ";
			query += " WHERE Az = " + Application.Current.One.CodAz.ToSql();
			query += " AND Tipo = " + chiamata.AnaTipo.ToSql();
			query += " AND Cod = " + chiamata.AnaCod.ToSql();
			temp = Application.Current.One.Execute(query, "Anag");
			dataSet.Tables.Add(temp);

			// A null doc counts as having no document.
			bool exists = doc?.Exists ?? false;
			if (exists)
			{
				DocumentiRepository documentiRepository = new DocumentiRepository(Application.Current.One);

				DataTable anag = dataSet.Tables["Anag"];
				string tipoFatCli = "";
				int codFatCli = 0;
				// If the customer row is missing, the billing type "" and code 0 are passed to
				// GetDocRig.
				if (anag.Rows.Count > 0)
				{
					tipoFatCli = anag.Rows[0].ToString("AnaTipoFat");
					codFatCli = anag.Rows[0].ToInt("AnaCodFat");
				}

				dataSet.Tables.Add(documentiRepository.GetDocTes(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr));
				dataSet.Tables.Add(documentiRepository.GetDocRig(doc.Key.Az, doc.Key.Tipo, doc.Key.Anno, doc.Key.Serie, doc.Key.Nr, chiamata.AnaTipo, chiamata.AnaCod, tipoFatCli, codFatCli, false));
			}
			else
			{
				// WHERE 1=0 returns no rows but keeps the table schema, so the report still finds
				// DocTes and DocRig.
				query = "SELECT * FROM DocTes WHERE 1=0";
				temp = Application.Current.One.Execute(query, "DocTes");
				dataSet.Tables.Add(temp);

				query = "SELECT * FROM DocRig WHERE 1=0";
				temp = Application.Current.One.Execute(query, "DocRig");
				dataSet.Tables.Add(temp);
			}

			// opzioni dinamiche del report
			DataTable optionsTable = new DataTable("ReportOptions");
			optionsTable.Columns.Add("HasDoc", typeof(int));

			DataRow row1 = optionsTable.NewRow();
			row1["HasDoc"] = exists ? 1 : 0;

			optionsTable.Rows.Add(row1);
			dataSet.Tables.Add(optionsTable);

			return dataSet;
		}
	}
}
