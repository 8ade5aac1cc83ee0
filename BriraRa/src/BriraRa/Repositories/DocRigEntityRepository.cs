/*
 * Reads document lines (DocRig) from storage, either for one document key or by search options,
 * and builds a report DataSet of pending lines. The options-based GetAll and GetReportData both
 * use the SqlBackorder join query and the filter text from GetSqlWhereClause. GetReportData then
 * fills two computed columns on each row. It uses a per-article cache whose available quantity is
 * consumed row by row in query order. Finally it appends a one-row totals table and the Anag and
 * AnagDest rows for the search keys. Filter values are written into the SQL text through ToSql.
 */
using One;
using One.Repositories;
using BriraRa.Entities;
using BriraRa.Searches;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using LorleTec.Core;
using LorleTec.Core.Data;

namespace BriraRa.Repositories
{
	public class DocRigEntityRepository : OneRepository<DocRigEntity, DocRigKey>
	{
		/// <summary>
		/// Null text columns come back as '' and numeric columns are rounded. The inner join to
		/// DocTes drops lines that have no header. The left join to Anag keeps them, with a null
		/// Anag_RagSoc. There is no WHERE clause here; callers append one.
		/// </summary>
		private const string SqlBackorder = @"SELECT 
    DocRig.Az,
    DocRig.Tipo,
	DocRig.Anno,  
	DocRig.Serie,
    DocRig.Nr,
    DocRig.Riga,
    DocRig.Guid as Guid,
    DocRig.StaRec,
    DocRig.VerRec,
    DocRig.DataIns,
    DocRig.DataMod,
    COALESCE(DocRig.UidIns, '') as UidIns,
    COALESCE(DocRig.UidMod, '') as UidMod,
    COALESCE(DocRig.DocTipo, '') as DocTipo,
    COALESCE(DocRig.CodArt, '') as CodArt,
    COALESCE(DocRig.DesArt, '') as DesArt,
    COALESCE(DocRig.DesAna, '') as DesAna,
    COALESCE(DocRig.CodUm, '') as CodUm,
    ROUND(DocRig.Qta, 6) as Qta,
    COALESCE(DocRig.CodUmMag, '') as CodUmMag,
    ROUND(DocRig.QtaMag, 6) as QtaMag,
    ROUND(DocRig.QtaEvas, 6) as QtaEvas,
    COALESCE(DocRig.Evas, '') as Evas,
    ROUND(DocRig.QtaPren, 6) as QtaPren,
    DocRig.TipoOmag,
    COALESCE(DocRig.CodUmPrz, '') as CodUmPrz,
    ROUND(DocRig.Prz, 6) as Prz,
    DocRig.FlgPrzNetto,
    ROUND(DocRig.Sco1, 4) as Sco1,
    ROUND(DocRig.Sco2, 4) as Sco2,
    ROUND(DocRig.Sco3, 4) as Sco3,
    ROUND(DocRig.Sco4, 4) as Sco4,
    ROUND(DocRig.Sco5, 4) as Sco5,
    ROUND(DocRig.Sco6, 4) as Sco6,
    ROUND(DocRig.PrzNetto, 6) as PrzNetto,
    ROUND(DocRig.PrzNettoStd, 6) as PrzNettoStd,
    ROUND(DocRig.PrzList, 6) as PrzList,
    COALESCE(DocRig.CodAge1, '') as CodAge1,
    COALESCE(DocRig.CodAge2, '') as CodAge2,
    COALESCE(DocRig.CodAge3, '') as CodAge3,
    COALESCE(DocRig.CodAge4, '') as CodAge4,
    COALESCE(DocRig.CodAge5, '') as CodAge5,
    ROUND(DocRig.Prov1, 4) as Prov1,
    ROUND(DocRig.Prov2, 4) as Prov2,
    ROUND(DocRig.Prov3, 4) as Prov3,
    ROUND(DocRig.Prov4, 4) as Prov4,
    ROUND(DocRig.Prov5, 4) as Prov5,
    ROUND(DocRig.ProvVal1, 6) as ProvVal1,
    ROUND(DocRig.ProvVal2, 6) as ProvVal2,
    ROUND(DocRig.ProvVal3, 6) as ProvVal3,
    ROUND(DocRig.ProvVal4, 6) as ProvVal4,
    ROUND(DocRig.ProvVal5, 6) as ProvVal5,
    ROUND(DocRig.Imp, 2) as Imp,
    ROUND(DocRig.ImpAcq, 2) as ImpAcq,
    ROUND(DocRig.TotProv1, 2) as TotProv1,
    ROUND(DocRig.TotProv2, 2) as TotProv2,
    ROUND(DocRig.TotProv3, 2) as TotProv3,
    ROUND(DocRig.TotProv4, 2) as TotProv4,
    ROUND(DocRig.TotProv5, 2) as TotProv5,
    COALESCE(DocRig.CodIva, '') as CodIva,
    COALESCE(DocRig.CodGCons, '') as CodGCons,
    DocRig.DataCons,
    COALESCE(DocRig.Note, '') as Note,
    DocRig.TipoNote,
    COALESCE(DocRig.SyncUid, '') as SyncUid,
    DocRig.CodMag,
    COALESCE(DocRig.CodCau, '') as CodCau,
    DocRig.CodMagContr,
    COALESCE(DocRig.CodCauContr, '') as CodCauContr,
    COALESCE(DocRig.CodUmAnag, '') as CodUmAnag,
    ROUND(DocRig.QtaAnag, 6) as QtaAnag,
    DocRig.AnaCodGrp,
    DocRig.AnaCodCes,
    DocRig.TipoVend,
    DocRig.GesMatr,
    COALESCE(DocRig.CodList, '') as CodList,
    DocRig.RigaCol,
    DocRig.Ord,
    COALESCE(DocRig.DepAli, '') as DepAli,
    ROUND(DocRig.QtaOmag, 6) as QtaOmag,
    ROUND(DocRig.PercQtaOmag, 4) as PercQtaOmag,
    coalesce(DocRig.PromoCod, '') AS PromoCod,
    DocRig.PromoRiga, DocTes.Data, COALESCE(DocTes.AnaTipo, '') as AnaTipo, DocTes.AnaCod, Anag.RagSoc as Anag_RagSoc
    FROM DocRig 
    INNER JOIN DocTes 
        ON DocTes.Az = DocRig.Az AND DocTes.Tipo = DocRig.Tipo AND DocTes.Anno = DocRig.Anno AND DocTes.Serie = DocRig.Serie AND DocTes.Nr = DocRig.Nr 
    LEFT JOIN Anag ON Anag.Az = DocTes.Az AND Anag.Tipo = DocTes.AnaTipo AND Anag.Cod = DocTes.AnaCod";

		public DocRigEntityRepository(OneStorage storage) : base(storage)
		{
		}

		public IEnumerable<DocRigEntity> GetAll(DocTesKey docKey)
		{
			DbCommand com = GetCommandSelectAll(docKey.Az);
			// The appended text starts with AND, so it adds to the condition that
			// GetCommandSelectAll built for Az. Lines are returned in Ord order, then Riga.
			com.CommandText += string.Format(" AND Tipo = {0} AND Anno = {1} AND Serie = {2} AND Nr = {3} ORDER BY Ord,Riga", docKey.Tipo.ToSql(), docKey.Anno.ToSql(),
				docKey.Serie.ToSql(), docKey.Nr.ToSql());

			return GetAll(com);
		}
		/// <summary>
		/// Ottiene l'elenco delle righe dei documenti che soddisfano i criteri di ricerca.
		/// </summary>
		/// <param name="options">Criteri di ricerca</param>
		/// <returns> Elenco delle righe dei documenti </returns>
		public IEnumerable<DocRigEntity> GetAll(SearchDocumentOptions options)
		{
			// Lines whose CodArt is 'D' and that carry a promo code are excluded. Results are
			// grouped by type, with the newest header date first within each type.
			var sql = SqlBackorder + " WHERE " + GetSqlWhereClause(options) + " AND NOT (DocRig.CodArt = 'D' AND coalesce(DocRig.PromoCod,'') <> '') ORDER BY " +
				" DocRig.Tipo, DocTes.Data DESC, DocRig.Anno DESC, DocRig.Serie, DocRig.Nr DESC, DocRig.Ord, DocRig.Riga";

			using (var com = storage.CreateCommand(sql))
				return GetAll(com);

		}

		private string GetSqlWhereClause(SearchDocumentOptions options)
		{
			var sqlWhere = new StringBuilder();
			// Sospesi picks headers that are sync-disabled or draft. Otherwise both kinds are
			// excluded, and NULL counts as not set.
			if (options.Sospesi)
			{
				sqlWhere.Append("(DocTes.SyncDis = 1 OR DocTes.Bozza = 1)");
			}
			else
			{
				sqlWhere.Append("(DocTes.SyncDis IS NULL OR DocTes.SyncDis <> 1) AND (DocTes.Bozza IS NULL OR DocTes.Bozza = 0)");
			}

			// An empty string or a zero value leaves that field unfiltered, here and in the next
			// checks.
			if (!string.IsNullOrEmpty(options.Tipo))
			{
				sqlWhere.AppendFormat(" AND DocTes.Tipo = {0}", options.Tipo.ToSql());
			}

			if (options.Anno > 0)
			{
				sqlWhere.AppendFormat(" AND DocTes.Anno = {0}", options.Anno.ToSql());
			}

			if (!string.IsNullOrEmpty(options.Serie))
			{
				sqlWhere.AppendFormat(" AND DocTes.Serie = {0}", options.Serie.ToSql());
			}

			if (options.Nr > 0)
			{
				sqlWhere.AppendFormat(" AND DocTes.Nr = {0}", options.Nr.ToSql());
			}

			if (options.DaData > SqlLiterals.SqlDateMin)
			{
				sqlWhere.AppendFormat(" AND DocTes.Data >= {0}", options.DaData.Date.ToSql());
			}

			if (options.AData > SqlLiterals.SqlDateMin)
			{
				// The end date is inclusive. Adding one day and using < keeps rows at any time
				// during AData itself.
				sqlWhere.AppendFormat(" AND DocTes.Data < {0}", options.AData.AddDays(1).Date.ToSql());
			}

			// The anagraphic filter applies only when Cod is positive, and it then matches on both
			// Tipo and Cod.
			if (options.AnagKey.Cod > 0)
			{
				sqlWhere.AppendFormat(" AND DocTes.AnaTipo = {0} AND DocTes.AnaCod = {1}", options.AnagKey.Tipo.ToSql(), options.AnagKey.Cod.ToSql());
			}

			if (!string.IsNullOrEmpty(options.AnagDestKey.Cod))
			{
				sqlWhere.AppendFormat(" AND DocTes.CodDest = {0}", options.AnagDestKey.Cod.ToSql());
			}

			if (options.SyncState != DocSyncState.Undefined)
			{
				sqlWhere.AppendFormat(" AND DocTes.SyncSta = {0}", options.SyncState.ToSql());
			}

			// Null means no filter. True keeps only lines marked 'S'. False keeps unmarked lines,
			// plus lines with an empty CodArt even when they are marked.
			if (options.Evasi != null)
			{
				if (options.Evasi == true)
				{
					sqlWhere.Append(" AND DocRig.Evas = 'S'");
				}
				else
				{
					sqlWhere.Append(" AND (DocRig.Evas IS NULL OR DocRig.Evas <> 'S' OR DocRig.CodArt = '')");
				}
			}

			// The StatoIncasso flags are combined with OR into one condition.
			if (options.Incassati != StatoIncasso.None)
			{
				string incassatiWhere = "";

				if ((options.Incassati & StatoIncasso.NonIncassati) == StatoIncasso.NonIncassati)
				{
					incassatiWhere = " ((DocTes.Fat IS NULL OR DocTes.Fat <> 'S') AND COALESCE(DocTes.ImpPag,0) = 0)";
				}

				if ((options.Incassati & StatoIncasso.ParzialmenteIncassati) == StatoIncasso.ParzialmenteIncassati)
				{
					if (!string.IsNullOrEmpty(incassatiWhere))
						incassatiWhere += " OR ";

					incassatiWhere += " ((DocTes.Fat IS NULL OR DocTes.Fat <> 'S') AND COALESCE(DocTes.ImpPag,0) > 0 AND COALESCE(DocTes.ImpPag,0) < DocTes.Totale)";
				}

				// This term is added only when the option equals Incassati exactly, not when
				// Incassati is one flag among several.
				if (options.Incassati == StatoIncasso.Incassati)
				{
					if (!string.IsNullOrEmpty(incassatiWhere))
						incassatiWhere += " OR ";

					incassatiWhere += " (COALESCE(DocTes.Fat,'') = 'S' OR DocTes.ImpPag >= DocTes.Totale)";
				}

				if ((options.Incassati & StatoIncasso.NonIncassati) == StatoIncasso.NonIncassati ||
					(options.Incassati & StatoIncasso.ParzialmenteIncassati) == StatoIncasso.ParzialmenteIncassati)
				{
					// Whenever NonIncassati or ParzialmenteIncassati is set, the whole OR group is
					// restricted to documents with a positive Totale.
					incassatiWhere = "DocTes.Totale > 0 AND (" + incassatiWhere + ")";
				}

				if (!string.IsNullOrEmpty(incassatiWhere))
				{
					sqlWhere.Append(" AND (" + incassatiWhere + ")");
				}
			}

			// The null-conditional lets a null ArticoloKey skip the article filter.
			if (!string.IsNullOrEmpty(options.ArticoloKey?.Cod))
			{
				sqlWhere.AppendFormat(" AND DocRig.CodArt = {0}", options.ArticoloKey.Cod.ToSql());
			}

			return sqlWhere.ToString();
		}

		/// <summary>
		/// Restituisce un DataSet di riporto contenente dati di record nelle varie tabelle di un documento
		/// </summary>
		/// <param name="options">Criteri di ricerca</param>
		/// <returns>Un DataSet di riporto dei dati trovati</returns>
		public DataSet GetReportData(SearchDocumentOptions options)
		{
			DataSet ds = new DataSet();

			// Lines without a promo code are kept. Promo lines are kept only when PromoRiga is
			// non-zero.
			string sqlPromoWhere = "(DocRig.PromoCod = '' OR DocRig.PromoCod IS NULL) OR (DocRig.PromoCod <> '' AND coalesce(DocRig.PromoRiga, 0) <> 0)";

			string sqlOrder = "Anag.RagSoc, DocRig.Tipo, DocTes.Data DESC, DocRig.Anno, DocRig.Serie, DocRig.Nr, DocRig.Riga";

			// The search filter is wrapped in parentheses so its ORs cannot mix with the promo
			// condition. Rows are ordered by customer name first.
			string sql = SqlBackorder + " WHERE (" + GetSqlWhereClause(options) + @") AND (" + sqlPromoWhere + @") ORDER BY ";

			sql = sql + sqlOrder;

			DataTable data = this.storage.Execute(sql, "DocRig");

			// These repositories are built on Application.Current.One rather than on this
			// repository's storage.
			DocStorRepository docStorRepo = new DocStorRepository(Application.Current.One);
			ProgrStaRepository repoProgrSta = new ProgrStaRepository(Application.Current.One);

			// These columns are added after the query, so every row starts with no value and is
			// filled in the loop below.
			data.Columns.Add("OADataCons", typeof(DateTime));
			data.Columns.Add("ImpPrzList", typeof(decimal));

			Dictionary<string, BackorderCache> cache = new Dictionary<string, BackorderCache>();

			foreach (DataRow drRigDocSel in data.Rows)
			{
				decimal qtaMag = drRigDocSel.ToDecimal("QtaMag");
				decimal qtaEvas = drRigDocSel.ToDecimal("QtaEvas");
				string evas = drRigDocSel.ToString("Evas");
				decimal przList = Get<decimal>(drRigDocSel, "PrzList");
				decimal przNetto = Get<decimal>(drRigDocSel, "PrzNetto");

				// This is the quantity still to deliver, or zero when Evas is 'S' (compared
				// case-insensitively). Example: QtaMag 10 and QtaEvas 4 with Evas empty give 6.
				decimal qtaEvadere = string.Compare(evas, "S", true) != 0 ? qtaMag - qtaEvas : 0;
				// The pending quantity is valued at list price and the delivered quantity at net
				// price. Without a list price or a pending quantity, the full QtaMag is valued at
				// net. Example: PrzList 5, PrzNetto 4, pending 6, delivered 4 gives 6*5 + 4*4 =
				// 46.
				drRigDocSel["ImpPrzList"] = przList > 0 && qtaEvadere > 0 ? przList * qtaEvadere + przNetto * qtaEvas : przNetto * qtaMag;

				if (qtaEvadere > 0)
				{
					BackorderCache bkc = null;

					string codArt = (string)drRigDocSel["CodArt"];

					// On the first row of each article, the cache loads the first purchase-order
					// date and the availability at CodMagSede. Availability is Esis minus
					// TotOrdVen, or 0 when there is no ProgrSta record.
					if (!cache.TryGetValue(codArt, out bkc))
					{
						bkc = new BackorderCache();
						bkc.OADataCons = docStorRepo.GetFirstOrdAcq(new ArticoloKey(codAz, codArt));
						var progrSta = repoProgrSta.Read(new ProgrStaKey(codAz, Application.Current.Options.CodMagSede, codArt));
						bkc.Disp = progrSta != null ? progrSta.Esis - progrSta.TotOrdVen : 0;
						cache.Add(codArt, bkc);
					}

					// When the remaining availability covers the pending quantity, no purchase
					// date is shown; otherwise the row gets the cached date.
					if ((bkc.OADataCons ?? SqlLiterals.SqlDateMin) < SqlLiterals.SqlDateMin || bkc.Disp >= qtaEvadere)
					{
						drRigDocSel["OADataCons"] = DBNull.Value;
					}
					else
					{
						drRigDocSel["OADataCons"] = bkc.OADataCons;
					}

					// Stock is consumed in sort order. Example: with Disp 8, a first row pending 5
					// shows no date and leaves 3. A second row pending 5 then shows the date and
					// leaves -2.
					bkc.Disp = bkc.Disp - qtaEvadere;
				}
				else
				{
					drRigDocSel["OADataCons"] = DBNull.Value;
				}
			}

			cache.Clear();
			cache = null;

			ds.Tables.Add(data);

			// Creo una tabella con il campo di totale degli importi del documento
			DataTable dtTotali = new DataTable("Totali");
			dtTotali.Columns.Add(new DataColumn("TotImp", typeof(decimal)));
			dtTotali.Columns.Add(new DataColumn("TotImpEvas", typeof(decimal)));
			dtTotali.Columns.Add(new DataColumn("TotImpPrzList", typeof(decimal)));
			dtTotali.Columns.Add(new DataColumn("TotImpEvasPrzList", typeof(decimal)));
			dtTotali.Columns.Add(new DataColumn("VisPrzList", typeof(bool)));

			var dr = dtTotali.NewRow();
			decimal totImp = 0;
			decimal totImpEvas = 0;
			decimal totImpPrzList = 0;

			foreach (DataRow drRigDocSel in data.Rows)
			{
				string evas = Get<string>(drRigDocSel, "Evas");
				decimal qtaMag = (Get<decimal>(drRigDocSel, "QtaMag"));
				decimal qtaEvas = (Get<decimal>(drRigDocSel, "QtaEvas"));
				decimal przNetto = (Get<decimal>(drRigDocSel, "PrzNetto"));
				decimal imp = (Get<decimal>(drRigDocSel, "Imp"));
				decimal przList = (Get<decimal>(drRigDocSel, "PrzList"));

				totImp += imp;
				// A line marked 'S' counts its whole QtaMag as delivered, whatever QtaEvas holds.
				qtaEvas = string.Compare(evas, "S", true) == 0 ? qtaMag : qtaEvas;
				decimal impEvas = qtaEvas * przNetto;
				totImpEvas += impEvas;
				// This mirrors ImpPrzList: the remaining quantity at list price (or net price when
				// there is no list price) plus the delivered value at net. Example: QtaMag 10,
				// QtaEvas 4, PrzNetto 4, PrzList 5 gives 16 + 30 = 46.
				totImpPrzList += ((przList > 0) ? przList * (qtaMag - qtaEvas) : przNetto * (qtaMag - qtaEvas)) + impEvas;
			}

			dr["TotImp"] = totImp;
			dr["TotImpEvas"] = totImpEvas;
			dr["TotImpPrzList"] = totImpPrzList;
			// VisPrzList is copied from the options unchanged.
			dr["VisPrzList"] = options.VisPrzList;
			dtTotali.Rows.Add(dr);

			ds.Tables.Add(dtTotali);

			// Includo i dati di Anag
			DataTable dtAnag = storage.Execute(string.Format("SELECT * FROM Anag WHERE Az = {0} AND Tipo = {1} AND Cod = {2}", options.AnagKey.Az.ToSql(), options.AnagKey.Tipo.ToSql(), options.AnagKey.Cod.ToSql()), "Anag");
			ds.Tables.Add(dtAnag);

			// Includo i dati di AnagDest
			DataTable dtAnagDest = storage.Execute(string.Format("SELECT * FROM AnagDest WHERE Az = {0} AND AnaTipo = {1} AND AnaCod = {2} AND Cod = {3}",
				options.AnagDestKey.Az.ToSql(), options.AnagDestKey.AnaTipo.ToSql(), options.AnagDestKey.AnaCod.ToSql(), options.AnagDestKey.Cod.ToSql()), "AnagDest");
			ds.Tables.Add(dtAnagDest);

			return ds;
		}

		/// <summary>
		/// A null or DBNull value becomes default(T) before conversion. That gives zero for decimal
		/// and null for string, and string.Compare treats null as not equal to "S".
		/// </summary>
		private T Get<T>(DataRow row, string fieldName)
		{
			object value = row[fieldName];

			if (value == null || value == DBNull.Value)
				value = default(T);

			return (T)Convert.ChangeType(value, typeof(T));
		}

		/// <summary>
		/// Holds one article's purchase-order date and its running availability. The same instance
		/// is shared by every row of that article within one GetReportData call.
		/// </summary>
		private class BackorderCache
		{
			public DateTime? OADataCons;
			public decimal? Disp;
		}
	}
}
