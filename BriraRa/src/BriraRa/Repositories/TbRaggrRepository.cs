/*
 * Reads the current company's TbRaggr tree, where a row's CodCol holds its parent's Cod and the
 * tree walks use only Tipo 1 rows. GetUsed starts from groups that articles reference in CodRagr1
 * and climbs to every ancestor through GetParents. GetChildren(string) descends from one code to
 * every descendant through the list overload. Both list helpers query at most 20 codes per IN
 * clause.
 */
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class TbRaggrRepository : OneRepository<TbRaggr, TbRaggrKey>
	{
		public TbRaggrRepository(OneStorage storage) : base(storage)
		{ }


		public IList<TbRaggr> GetUsed()
		{
			using (var cmd = storage.CreateCommand())
			{
				cmd.CommandText = " SELECT DISTINCT TbRaggr.* FROM TbRaggr INNER JOIN Articoli ON TbRaggr.Az = Articoli.Az AND TbRaggr.Cod = Articoli.CodRagr1 WHERE TbRaggr.Az = @Az AND TbRaggr.Tipo = 1 order by TbRaggr.Ord asc, TbRaggr.Des asc";
				cmd.AddParameter("Az", System.Data.DbType.Int16).Value = codAz;

				HashSet<TbRaggr> res = new HashSet<TbRaggr>(GetAll(cmd));

                IEnumerable<TbRaggr> lastParents = res;
                // Each pass fetches the parents of the previous pass and adds the unseen ones. The
                // loop stops when a pass finds none: a leaf A under B under C takes three passes,
                // and the last returns nothing.
                do
                {
                    lastParents = GetParents(lastParents);

                    foreach (TbRaggr parent in lastParents)
                        if (!res.Contains(parent))
							res.Add(parent);                    
                }
                while (lastParents.Count() > 0);
                



                return res.ToList();
			}
		}


		/// <summary>
		/// Returns the groups of the given Tipo referenced by any of the five CodRagr columns of
		/// articles, sorted by description.
		/// </summary>
		public virtual IEnumerable<TbRaggr> GetAllUsed(byte tipoRaggr)
		{
			using (DbCommand cmd = GetCommandSelectAll(codAz))
			{
				cmd.CommandText += String.Format(" AND Tipo = {0}", tipoRaggr.ToSql());
				cmd.CommandText += " AND EXISTS (SELECT Az FROM Articoli WHERE (TbRaggr.Cod = Articoli.CodRagr1 OR TbRaggr.Cod = Articoli.CodRagr2 OR TbRaggr.Cod = Articoli.CodRagr3 OR TbRaggr.Cod = Articoli.CodRagr4 OR TbRaggr.Cod = Articoli.CodRagr5) LIMIT 1) ORDER By TbRaggr.Des";
				
				IEnumerable<TbRaggr> res = GetAll(cmd);

                return res;
			}
		}


        /// <summary>
        /// Collects the distinct non-empty CodCol values and loads the Tipo 1 groups with those
        /// codes, 20 per query, so 45 codes run queries of 20, 20 and 5. Roots have no CodCol, so
        /// they yield an empty result.
        /// </summary>
        public IEnumerable<TbRaggr> GetParents(IEnumerable<TbRaggr> children)
        {            
            List<TbRaggr> res = new List<TbRaggr>();

            StringBuilder where = new StringBuilder();
            int inCount = 0;

			HashSet<string> parentRaggrCodes = new HashSet<string>();

            foreach (TbRaggr raggr in children.Where(r => string.IsNullOrEmpty(r.CodCol) == false))
				if (parentRaggrCodes.Contains(raggr.CodCol) == false)
					parentRaggrCodes.Add(raggr.CodCol);

            foreach (string codCol in parentRaggrCodes)
            {
                where.Append(codCol.ToSql());
                where.Append(',');
                inCount++;

                if (inCount == 20)
                {
                    where.Remove(where.Length - 1, 1);
                    using (DbCommand cmd = GetCommandSelectAll(codAz))
                    {
                        cmd.CommandText += String.Format(" AND Tipo = 1 AND Cod IN ({0})", where.ToString());
                        res.AddRange(GetAll(cmd));
                    }

                    inCount = 0;
                    where.Clear();
                }
            }

            // Queries the final partial batch. With no codes at all, no query runs.
            if (inCount > 0)
            {
                where.Remove(where.Length - 1, 1);
                using (DbCommand cmd = GetCommandSelectAll(codAz))
                {
                    cmd.CommandText += String.Format(" AND Tipo = 1 AND Cod IN ({0})", where.ToString());
                    res.AddRange(GetAll(cmd));
                }
            }

            return res;
        }


		/// <summary>
		/// Replaces the base select text with a query for the direct Tipo 1 children of codRaggr,
		/// then descends level by level. The result holds every descendant but not codRaggr itself.
		/// </summary>
		public IList<TbRaggr> GetChildren(string codRaggr)
		{
			var result = new List<TbRaggr>();

			using (var cmd = GetCommandSelectAll(codAz))
			{
				cmd.CommandText = $"SELECT DISTINCT TbRaggr.* FROM TbRaggr WHERE Az = {codAz} AND TbRaggr.Tipo = 1 AND TbRaggr.CodCol = {codRaggr.ToSql()}";

				var tmpRes = GetAll(cmd);
				result.AddRange(tmpRes);

				// A root R with children A and B and a grandchild C under A ends after the pass
				// that finds no children for C.
				do
				{
					tmpRes = GetChildren(tmpRes);

					foreach (TbRaggr child in tmpRes)
						if (!result.Contains(child))
							result.Add(child);
				}
				while (tmpRes.Count() > 0);
			}

			return result;
		}

		/// <summary>
		/// Loads the Tipo 1 groups whose CodCol equals any parent's Cod, 20 parent codes per IN
		/// query. Empty input runs no query and returns an empty list.
		/// </summary>
		public IEnumerable<TbRaggr> GetChildren(IEnumerable<TbRaggr> parents)
		{
			List<TbRaggr> result = new List<TbRaggr>();

			StringBuilder where = new StringBuilder();
			int inCount = 0;
			foreach (TbRaggr raggr in parents)
			{
				where.Append(raggr.Key.Cod.ToSql());
				where.Append(',');
				inCount++;

				if (inCount == 20)
				{
					where.Remove(where.Length - 1, 1);
					using (DbCommand cmd = GetCommandSelectAll(codAz))
					{
						cmd.CommandText += String.Format(" AND Tipo = 1 AND CodCol IN ({0})", where.ToString());
						result.AddRange(GetAll(cmd));
					}

					inCount = 0;
					where.Clear();
				}
			}

			if (inCount > 0)
			{
				where.Remove(where.Length - 1, 1);
				using (DbCommand cmd = GetCommandSelectAll(codAz))
				{
					cmd.CommandText += String.Format(" AND Tipo = 1 AND CodCol IN ({0})", where.ToString());
					result.AddRange(GetAll(cmd));
				}
			}

			return result;
		}
	}
}
