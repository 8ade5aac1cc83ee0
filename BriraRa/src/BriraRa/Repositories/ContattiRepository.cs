/*
 * Reads contacts for the current company, filtered by contact type, by whether they are linked to
 * a customer record, by search text across chosen fields and by distance from a position. It also
 * reads the contact linked to a customer key and renumbers a locally created lead. Searches
 * combine a SQL fragment from GetWhereAnagAssociata with a LINQ predicate turned into SQL by
 * Query().ToSql.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using LorleTec.Core.Data;
using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Searches;
using Xamarin.Essentials;

namespace BriraRa.Repositories
{
	public class ContattiRepository : OneRepository<Contatto, ContattoKey>
	{
		public ContattiRepository(OneStorage storage) : base(storage)
		{
		}

		public virtual IEnumerable<Contatto> GetAll(TipiContatto tipoContatto, bool? conAnagAssociata = null)
		{
			// When GetWhereAnagAssociata returns null, the condition becomes (1), which matches
			// every row.
			var query = $"SELECT * FROM Contatti WHERE Az = {codAz} AND Tipo = {tipoContatto.GetDbCod().ToSql()} AND ({GetWhereAnagAssociata(conAnagAssociata) ?? "1"})";
			using (var cmd = storage.CreateCommand(query))
			{
				return GetAll(cmd);
			}
		}

		public virtual IEnumerable<Contatto> GetAll(SearchAnagOptions searchOptions, bool ? conAnagAssociata = null, Location myPosition = null)
		{
			try
			{
				List<Contatto> clienti = new List<Contatto>();

				// With IncludiLeads false, no query runs and an empty list is returned.
				if (searchOptions.IncludiLeads)
				{
					Expression<Func<Contatto, bool>> predicate;
					// Empty text matches everything; otherwise each enabled field is OR-ed onto a
					// false start, so with no field enabled nothing matches.
					if (string.IsNullOrEmpty(searchOptions.SearchText))
						predicate = PredicateBuilder.True<Contatto>();
					else
					{
						predicate = PredicateBuilder.False<Contatto>();
						// Code is searched only when the text parses as an integer: "123" matches
						// code 123, while "ab" adds nothing.
						if (searchOptions.Cod && int.TryParse(searchOptions.SearchText, out int cod))
							predicate = PredicateBuilder.Or(predicate, item => item.Key.Cod == cod);
						if (searchOptions.RagSoc)
							predicate = PredicateBuilder.Or(predicate, item => item.Des.Contains(searchOptions.SearchText));
						if (searchOptions.Ind)
							predicate = PredicateBuilder.Or(predicate, item => item.Ind.Contains(searchOptions.SearchText));
						if (searchOptions.CAP)
							predicate = PredicateBuilder.Or(predicate, item => item.Cap.Contains(searchOptions.SearchText));
						if (searchOptions.Citta)
							predicate = PredicateBuilder.Or(predicate, item => item.Citta.Contains(searchOptions.SearchText));
						if (searchOptions.Prov)
							predicate = PredicateBuilder.Or(predicate, item => item.Prov.Contains(searchOptions.SearchText));
					}

					// Both Leads and Mobile contact types are included.
					var query = $"SELECT * FROM Contatti WHERE Az = {codAz} AND (Tipo = {TipiContatto.Leads.GetDbCod().ToSql()} OR Tipo = {TipiContatto.Mobile.GetDbCod().ToSql()}) AND ({GetWhereAnagAssociata(conAnagAssociata) ?? "1"}) AND ({Query().ToSql(predicate)})";
					using (var cmd = storage.CreateCommand(query))
					{
						IEnumerable<Contatto> list = GetAll(cmd);

						// The distance filter runs in memory after the query, in kilometres, and
						// keeps only contacts strictly closer than DistanzaKm.
						if (myPosition != null && searchOptions.FilterByDistanza)
							list = list.Where(entity => new Location(entity.Lat, entity.Long).CalculateDistance(myPosition, DistanceUnits.Kilometers) < searchOptions.DistanzaKm);

						clienti.AddRange(list);
					}
				}

				return clienti;
			}
			catch (Exception e)
			{
				// Any failure is rethrown as ReadEntityException for Contatto.
				throw new ReadEntityException(typeof(Contatto), e);
			}
		}

		/// <summary>
		/// True requires both a non-empty type and a non-zero code. False requires the type to be
		/// empty or null and the code to be 0 or null. Null gives no condition at all.
		/// </summary>
		string GetWhereAnagAssociata(bool? conAnagAssociata)
		{
			string result;

			if (conAnagAssociata != null)
			{
				if (conAnagAssociata.Value)
					result = $"AnaTipo <> '' AND AnaCod <> 0";
				else
					result = $"(AnaTipo = '' OR AnaTipo IS NULL) AND (AnaCod = 0 OR AnaCod IS NULL)";
			}
			else
				result = null;

			return result;
		}

		internal Contatto Read(AnagKey key)
		{
			using (var cmd = GetCommandSelectAll(key.Az))
			{
				cmd.CommandText += $" AND AnaTipo = {key.Tipo.ToSql()} AND AnaCod = {key.Cod}";
				// Returns a new empty Contatto, never null, when no contact is linked.
				return GetAll(cmd).FirstOrDefault() ?? new Contatto();
			}
		}

		/// <summary>
		/// Moves the lead from oldCod to newCod, stores oldCod in CodMobile and sets the type to
		/// Leads, returning the number of rows changed.
		/// </summary>
		internal int ConsolidateLocalLead(int az, int oldCod, int newCod)
		{
			using (var cmd = storage.CreateCommand("UPDATE Contatti SET Cod = @p0, CodMobile = @p1, Tipo = @p2  WHERE Az = @p3 AND Cod = @p4",
											newCod, oldCod, TipiContatto.Leads.GetDbCod(), az, oldCod))
			{
				return cmd.ExecuteNonQuery();
			}
		}
	}
}
