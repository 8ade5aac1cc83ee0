/*
 * Pairs a statistic with its views and a list of where clauses, which is empty at construction for
 * the caller to fill.
 */
using BriraRa.Entities;
using System.Collections.Generic;

namespace BriraRa.Searches
{
	public class SearchStat
	{
		public SearchStat(Stat stat, StatVista[] statViste)
		{
			this.WhereClauses = new List<WhereClause>();
			this.StatViste = statViste;
			this.Stat = stat;
		}

		public List<WhereClause> WhereClauses { get; private set; }

		public Stat Stat { get; private set; }

		public StatVista[] StatViste { get; private set; }
	}
}
