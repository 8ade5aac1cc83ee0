/*
 * Reads customer records (Anag) for search screens. The option-driven GetAll turns a LINQ
 * predicate over the chosen fields into SQL text. It then appends raw SQL for destination names,
 * agent assignment and open due dates, and runs a single query. The distance filter is applied
 * afterwards, in memory, on the returned rows.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Searches;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using LorleTec.Core;
using LorleTec.Core.Data;
using One.Core.Data;
using One.Repositories;
using Xamarin.Essentials;

namespace BriraRa.Repositories
{
	public class AnagRepository : OneRepository<Anag, AnagKey>
	{
		public AnagRepository(OneStorage storage) : base(storage)
		{
		}

		public virtual IEnumerable<Anag> GetAll(short codAz, string tipo)
		{
			try
			{
				using (var command = GetCommandSelectAll(Application.Current.CurrentProfile.CodAz))
				{
					// Returns rows of the requested type together with those whose Tipo is 'M',
					// sorted by RagSoc.
					command.CommandText += string.Format(" AND (Tipo = {0} OR Tipo = 'M') ORDER BY RagSoc",
						Conversions.ToSql(tipo));
					return GetAll(command);
				}
			}
			catch (Exception ex)
			{
				// Any failure, SQL errors included, surfaces as ReadEntityException for Anag,
				// carrying the caught exception.
				throw new ReadEntityException(typeof(Anag), ex);
			}
		}

		public virtual IEnumerable<string> GetAllDistinctCodList(short codAz)
		{
			try
			{
				// Returns each non-empty, non-null CodList value once, taken across the Anag rows.
				using (var command = storage.CreateCommand("SELECT DISTINCT CodList FROM Anag WHERE CodList <> '' AND CodList IS NOT NULL"))
				{
					var results = new List<string>();
					storage.ExecuteReader(command, reader => results.Add(reader.GetString(0)), null, null);
					return results;
				}
			}
			catch (Exception ex)
			{
				throw new ReadEntityException(typeof(Anag), ex);
			}
		}

		public virtual IEnumerable<Anag> GetAll(SearchAnagOptions searchOptions, Location myPosition = null)
		{
			Expression<Func<Anag, bool>> condizRicerca = null;
			if (string.IsNullOrEmpty(searchOptions.SearchText))
			{
				condizRicerca = PredicateBuilder.True<Anag>();
			}
			else
			{
				condizRicerca = PredicateBuilder.False<Anag>();
				if (searchOptions.Cod)
				{
					// Code search applies only when the text is a whole number: "12" adds Cod ==
					// 12, while "ABC" adds nothing for the code.
					if (int.TryParse(searchOptions.SearchText, out int cod))
					{
						condizRicerca = condizRicerca.Or(item => item.Key.Cod == cod);
					}
				}
				if (searchOptions.RagSoc)
				{
					condizRicerca = condizRicerca.Or(item => item.RagSoc.Contains(searchOptions.SearchText));
				}
				if (searchOptions.Ind)
				{
					condizRicerca = condizRicerca.Or(item => item.Ind.Contains(searchOptions.SearchText));
				}
				if (searchOptions.CAP)
				{
					condizRicerca = condizRicerca.Or(item => item.Cap.Contains(searchOptions.SearchText));
				}
				if (searchOptions.Citta)
				{
					condizRicerca = condizRicerca.Or(item => item.Citta.Contains(searchOptions.SearchText));
				}
				if (searchOptions.Prov)
				{
					condizRicerca = condizRicerca.Or(item => item.Prov.Contains(searchOptions.SearchText));
				}
				if (searchOptions.SiglaRic)
				{
					condizRicerca = condizRicerca.Or(item => item.SiglaRic.Contains(searchOptions.SearchText));
				}
			}

			// The predicate becomes SQL text here so that the raw clauses below can be joined to
			// it.
			var whereSql = this.Query().ToSql(condizRicerca);

			// ORed with the search predicate only, so a match on a delivery-address name returns
			// the customer while the agent and dues conditions still apply.
			if (searchOptions.AnagDestRagSoc && !string.IsNullOrEmpty(searchOptions.SearchText))
			{
				whereSql += string.Format(" OR EXISTS (SELECT Az FROM AnagDest WHERE Anag.Az = AnagDest.Az AND Anag.Tipo = AnagDest.AnaTipo AND Anag.Cod = AnagDest.AnaCod AND (coalesce(RagSoc,'') like {0}))",
					Conversions.ToSql("%" + searchOptions.SearchText + "%"));
			}

			// The parentheses keep the ORed search terms together, so the AND conditions appended
			// next apply to every match.
			var selectSql = "SELECT * FROM Anag WHERE (" + whereSql + ")";

			// When general customers are hidden, a customer is kept only if one of CodAge to
			// CodAge5 is non-blank on it or on at least one of its destinations.
			if (!Application.Current.Options.ShowGeneralCustomers)
			{
				selectSql += " AND (NOT (coalesce(CodAge, '') = '' AND coalesce(CodAge2, '') = '' AND coalesce(CodAge3, '') = '' AND coalesce(CodAge4, '') = '' AND coalesce(CodAge5, '') = '')";
				selectSql += " OR EXISTS (SELECT Az FROM AnagDest WHERE Anag.Az = AnagDest.Az AND Anag.Tipo = AnagDest.AnaTipo AND Anag.Cod = AnagDest.AnaCod AND NOT (coalesce(CodAge, '') = '' AND coalesce(CodAge2, '') = '' AND coalesce(CodAge3, '') = '' AND coalesce(CodAge4, '') = '' AND coalesce(CodAge5, '') = '')))";
			}

			// A non-default FiltroScad requires the customer to appear in the open due-date query,
			// which is built with the agent's visibility setting. SoloDaRiscuotere narrows that
			// query to DaRiscuotere, and any other value uses Tutti.
			if (searchOptions.FiltroScad != default(FiltroScad))
			{
				var filtroScadenze = (FiltroScadenze)Application.Current.CurrentProfile.TbAgente.PrivVisSca;
				var statoPagamento = searchOptions.FiltroScad == FiltroScad.SoloDaRiscuotere
					? FiltraStatoPagamento.DaRiscuotere
					: FiltraStatoPagamento.Tutti;
				var oneStorage = (OneStorage)storage;
				var scadenSql = new ScadenRepository(oneStorage).GetAllOpenScadenCommandText(
					oneStorage.CodAz, "", 0, SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax,
					filtroScadenze, 0, statoPagamento, Array.Empty<TipoScaden>());
				selectSql = selectSql + " AND EXISTS (SELECT DISTINCT Az, AnaTipo, AnaCod FROM (" + scadenSql + ") Scaden WHERE Scaden.Az = Anag.Az and Scaden.AnaTipo = Anag.Tipo AND Scaden.AnaCod = Anag.Cod)";
			}

			selectSql += " ORDER BY RagSoc";

			using (var command = storage.CreateCommand(selectSql))
			{
				IEnumerable<Anag> anags = GetAll(command);
				// Applied only when a position is given and FilterByDistanza holds. The limit is
				// strict, so with DistanzaKm 50 a customer at 49.9 km stays and one at 50 km is
				// dropped.
				if (myPosition != null && searchOptions.FilterByDistanza)
				{
					anags = anags.Where(entity =>
						new Location(entity.Lat, entity.Long).CalculateDistance(myPosition, DistanceUnits.Kilometers) < searchOptions.DistanzaKm);
				}
				return anags;
			}
		}
	}
}
