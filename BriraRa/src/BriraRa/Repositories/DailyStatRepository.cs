/*
 * Builds an agent's activity summary for a date range in one DailyStatEntity. It runs a series of
 * aggregate queries over documents, payment schedules and calls, and each query fills its own
 * fields. Sales-document queries count only the document types the application is licensed for,
 * and link documents to the agent through ReplUid.
 */
using System;
using One.Core.Data;
using One.Repositories;
using BriraRa.Entities;
using LorleTec.Core;
using LorleTec.Core.Data;

namespace BriraRa.Repositories
{
	public class DailyStatRepository : Repository<DailyStatEntity>
	{
		public DailyStatRepository(OneStorage storage) : base(storage, storage.CodAz)
		{
		}

		public DailyStatEntity GetStatsForDocEmessi(TbAgente agente, DateTime daData, DateTime aData)
		{
			DailyStatEntity entity = new DailyStatEntity();

			string tipDocsList = ""; // epr filtrare i docs in base al tipo
			// Builds a quoted list from the licensed types, e.g. PV and FV licensed give
			// 'PV','FV'.
			foreach (var item in new string[] { "PV", "OV", "BV", "FV" })
				if (Application.Current.IsTipoDocLicensed(item))
					tipDocsList += $"'{item}',";
			tipDocsList = tipDocsList.TrimEnd(',');

			// Both date bounds are inclusive; @p0 to @p3 keep the same meaning in each query
			// reusing this condition.
			var condDocWhere = $@"Az = @p0 AND DocTipo IN ({tipDocsList}) AND DocTes.Data >= @p1 AND DocTes.Data <= @p2 AND ReplUid = @p3";

			var queryCount = $@"SELECT Count(*) AS CountDocumenti, Sum(coalesce(Totale, 0)) As TotDoc, Sum(coalesce(ImpOmag, 0)) As TotDocImpOmag, Sum(coalesce(ImpPag, 0)) As ImpPag FROM DocTes";

			using (var cmd = storage.CreateCommand(queryCount + " WHERE " + condDocWhere, codAz, daData, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader =>
				{
					entity.DocEmessi = reader.ToInt("CountDocumenti");
					entity.TotDoc = reader.ToDecimal("TotDoc");
					entity.TotDocImpOmag = reader.ToDecimal("TotDocImpOmag");
					entity.TotDocPag = reader.ToDecimal("ImpPag");
				});

			// Drafts are counted from SqlDateMin up to aData, so older drafts still open are
			// included whatever daData is.
			using (var cmd = storage.CreateCommand(queryCount + $" WHERE coalesce(Bozza, 0) = 1 AND " + condDocWhere, codAz, SqlLiterals.SqlDateMin, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader => { entity.DocSospesi = reader.ToInt("CountDocumenti"); entity.TotDocSosp = reader.ToDecimal("TotDoc"); });

			// doc non vendite
			string condDocNonVenditeWhere = $@"Az = @p0 AND DocTipo IN ('MM') AND DocTes.Data >= @p1 AND DocTes.Data <= @p2 AND ReplUid = @p3";
			// MM documents are counted separately, without the licence filter.
			using (var cmd = storage.CreateCommand(queryCount + " WHERE " + condDocNonVenditeWhere, codAz, daData, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader => { entity.AltriDocEmessi = reader.ToInt("CountDocumenti"); });

			// Non-draft documents with SyncSta 1 are counted from SqlDateMin up to aData.
			using (var cmd = storage.CreateCommand(queryCount + $@" WHERE coalesce(Bozza, 0) = 0 AND (coalesce(SyncSta, 0) = 1) AND " + condDocWhere, codAz, SqlLiterals.SqlDateMin, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader => { entity.DocDaInviare = reader.ToInt("CountDocumenti"); entity.TotDocDaInviare = reader.ToDecimal("TotDoc"); });


			// Counts distinct customers (AnaTipo 'C') with documents in the range, adding @p4 to
			// the shared parameters.
			queryCount = @"SELECT COUNT(DISTINCT AnaCod) AS ClientiVisitati FROM DocTes WHERE " + condDocWhere + @" AND AnaTipo = @p4";
			using (var cmd = storage.CreateCommand(queryCount, codAz, daData, aData, agente.Key.Cod, "C"))
				storage.ExecuteReader(cmd, reader =>
				{
					entity.DocClientiVisitati = reader.ToInt("ClientiVisitati");
				});

			// Payments are matched to the agent by CodAge, not ReplUid, and rows with ScaNum 0 are
			// excluded.
			queryCount = $@"SELECT Sum(coalesce(ImpPag, 0)) AS TotImpPag, Sum(coalesce(ImpAbb, 0)) AS TotImpAbb FROM ScadenPag WHERE Az = @p0 AND  DataPag >= @p1 AND DataPag <= @p2 AND CodAge = @p3 AND ScaNum <> 0;";
			using (var cmd = storage.CreateCommand(queryCount, codAz, daData, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader =>
				{
					entity.TotScaPag = reader.ToDecimal("TotImpPag");
					entity.TotScaPagAbb = reader.ToDecimal("TotImpAbb");
				});

			// Distinct customers with payments in the range, this time without the ScaNum filter.
			queryCount = $@"SELECT COUNT(DISTINCT AnaCod) AS ClientiVisitati FROM ScadenPag WHERE Az = @p0 AND  DataPag >= @p1 AND DataPag <= @p2 AND CodAge = @p3;";
			using (var cmd = storage.CreateCommand(queryCount, codAz, daData, aData, agente.Key.Cod))
				storage.ExecuteReader(cmd, reader =>
				{
					entity.ScaClientiVisitati = reader.ToInt("ClientiVisitati");
				});

			// Calls are counted per company only, not per agent.
			queryCount = $@"SELECT Count(*) AS Chiamate FROM Chiamate WHERE Az = @p0 AND DaData >= @p1 AND DaData <= @p2";
			using (var cmd = storage.CreateCommand(queryCount, CodAz, daData, aData))
				storage.ExecuteReader(cmd, reader =>
				{
					entity.Chiamate = reader.ToInt("Chiamate");
				});


			return entity;
		}
	}
}
