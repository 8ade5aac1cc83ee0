/*
 * Reads the delivery destinations (AnagDest rows) that belong to one Anag record, matched on its
 * Tipo and Cod key parts. Two methods add SQL text to a base command or write a raw count query.
 * The option-driven GetAll instead builds a LINQ predicate and lets the repository's query
 * provider translate it.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Searches;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using LorleTec.Core;
using LorleTec.Core.Data;
using One.Core.Data;
using One.Repositories;

namespace BriraRa.Repositories
{
	public class AnagDestRepository : OneRepository<AnagDest, AnagDestKey>
	{
		public AnagDestRepository(OneStorage storage) : base(storage)
		{
		}

		public IEnumerable<AnagDest> GetAll(Anag anag)
		{
			// The appended text begins with AND, so it extends the WHERE clause that the base
			// command already holds for Az.
			var command = GetCommandSelectAll(anag.Key.Az);
			command.CommandText += string.Format(" AND AnaTipo = {0} AND AnaCod = {1} ORDER By RagSoc ASC",
				Conversions.ToSql(anag.Key.Tipo),
				Conversions.ToSql(anag.Key.Cod));
			return base.GetAll(command);
		}

		public int Count(Anag anag)
		{
			var selectSql = string.Format("SELECT count(*) FROM AnagDest WHERE Az = {0} AND AnaTipo = {1} AND AnaCod = {2}",
				Conversions.ToSql(anag.Key.Az),
				Conversions.ToSql(anag.Key.Tipo),
				Conversions.ToSql(anag.Key.Cod));
			// The count is read as a long and narrowed to int.
			var res = storage.ExecuteScalar<long>(selectSql, 0);
			return (int)res;
		}

		public virtual IEnumerable<AnagDest> GetAll(Anag anag, SearchAnagDestOptions searchOptions)
		{
			var condizId = PredicateBuilder.True<AnagDest>();
			condizId = condizId.And(item => item.Key.AnaTipo == anag.Key.Tipo);
			condizId = condizId.And(item => item.Key.AnaCod == anag.Key.Cod);

			Expression<Func<AnagDest, bool>> condizRicerca = null;
			// With empty text the search fields set no limit, so every destination of the Anag is
			// returned.
			if (string.IsNullOrEmpty(searchOptions.SearchText))
			{
				condizRicerca = PredicateBuilder.True<AnagDest>();
			}
			else
			{
				// Starts false and ORs in each enabled field, so with no field enabled nothing
				// matches. Cod must equal the text, while the others only need to contain it:
				// "Rom" with Citta on matches "Roma".
				condizRicerca = PredicateBuilder.False<AnagDest>();
				if (searchOptions.Cod)
				{
					condizRicerca = condizRicerca.Or(item => item.Key.Cod == searchOptions.SearchText);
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
			}

			var condizGenerale = condizId.And(condizRicerca);
			return this.Query().Where(condizId.And(condizRicerca)).OrderBy(anagDest => anagDest.RagSoc).ToArray();
		}
	}
}
