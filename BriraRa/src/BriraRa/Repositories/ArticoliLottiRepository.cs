/*
 * Loads article lots (ArticoloLotto) for the repository's company, joined to their ProgrLotti rows
 * so that stock and warehouse can be filtered. GetAll turns a LINQ predicate into SQL and appends
 * availability and validity conditions from the search options. It then reads the rows itself
 * through storage, checking for cancellation on each row.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Searches;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using LorleTec.Core;
using LorleTec.Core.Data;
using One.Core;
using One.Core.Data;
using One.Repositories;

namespace BriraRa.Repositories
{
	public class ArticoliLottiRepository : OneRepository<ArticoloLotto, ArticoloLottoKey>
	{
		public ArticoliLottiRepository(OneStorage storage) : base(storage)
		{
		}

		private string GetSelectArticoliLottiSql(string whereSql)
		{
			// whereSql is inserted verbatim after the company filter, so it may refer to
			// ProgrLotti columns.
			var selectSql = string.Format(
				@"SELECT ArticoliLotti.*
				  FROM ArticoliLotti
				  LEFT JOIN ProgrLotti ON ArticoliLotti.Az = ProgrLotti.Az AND ArticoliLotti.CodArt = ProgrLotti.CodArt AND ArticoliLotti.Cod = ProgrLotti.CodLotto
				  WHERE ArticoliLotti.Az = {0} AND {1} ORDER BY ArticoliLotti.Cod",
				 Conversions.ToSql(this.codAz),
				  whereSql);
			return selectSql;
		}


		public virtual IEnumerable<ArticoloLotto> GetAll(Expression<Func<ArticoloLotto, bool>> where, CancellationToken cancel, SearchArticoliLottiOptions searchOptions)
		{
			string whereSql = this.Query().ToSql(where);

			if (searchOptions.OnlyAvailable)
			{
				// Lots with no ProgrLotti row have NULL here, so they are excluded once this
				// condition applies.
				whereSql += " AND ProgrLotti.Esis > 0";

				// A null or empty list skips the warehouse filter; [1, 3] gives "CodMag in (1,3)".
				if (searchOptions.CodMagsDisp?.Count > 0)
				{
					whereSql = whereSql + " AND ProgrLotti.CodMag in (" +
						string.Join(',', searchOptions.CodMagsDisp) + ")";
				}
			}

			if (searchOptions.OnlyValid)
			{
				// Validity is checked against today's date; a missing preparation date counts as
				// 1900-01-01, and a lot with no expiry date never expires.
				whereSql = whereSql + " AND COALESCE(ArticoliLotti.DataPrep, '1900-01-01') <= " + Conversions.ToSqlDateOnly(DateTime.Now.Date) +
									" AND (ArticoliLotti.DataScad IS NULL OR ArticoliLotti.DataScad >= " + Conversions.ToSqlDateOnly(DateTime.Now.Date) + ")";
			}

			var items = new List<ArticoloLotto>();
			var context = default(LoadEntityContext);

			this.storage.ExecuteReader(GetSelectArticoliLottiSql(whereSql),
				(reader) =>
					{
						// Cancelling throws OperationCanceledException from inside the row
						// callback.
						cancel.ThrowIfCancellationRequested();
						var entity = new ArticoloLotto();
						entity.BindTo(this.storage);
						// context is set only by the second callback, so that callback has to run
						// before any row is loaded.
						this.LoadProperties(entity, context);
						items.Add(entity);
					},
				(reader) =>
				{
					context = new LoadEntityContext(typeof(ArticoloLotto), reader, null);
				}
			);

            return items;
		}
	}
}
