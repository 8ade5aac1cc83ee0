/*
 * Manages per-customer frequent-article entries (ArticoloFreq), which may be tied to a delivery
 * destination through CodDest. The readers append key filters to the base select command.
 * ToggleArticoloFreq reads one entry by full key, then either creates it or flips its StaRec
 * between Normale and Annullato.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using LorleTec.Core;
using LorleTec.Core.Data;
using One.Core.Data;
using One.Repositories;

namespace BriraRa.Repositories
{
	public class ArticoliFreqRepository : OneRepository<ArticoloFreq, ArticoloFreqKey>
	{
		public ArticoliFreqRepository(OneStorage storage) : base(storage)
		{
		}

		public IEnumerable<ArticoloFreq> GetAll(AnagKey anagKey, AnagDestKey anagDestKey = null)
		{
			var command = GetCommandSelectAll(anagKey.Az);
			command.CommandText += string.Format(" AND AnaTipo = {0} AND AnaCod = {1}",
				Conversions.ToSql(anagKey.Tipo),
				Conversions.ToSql(anagKey.Cod));

            // Without a destination code, only customer-level entries match: those whose CodDest
            // is '0', empty or NULL.
            if (anagDestKey != null && !string.IsNullOrEmpty(anagDestKey.Cod))
			{
				command.CommandText += string.Format(" AND CodDest = {0}", Conversions.ToSql(anagDestKey.Cod));
			}
			else
			{
				command.CommandText += " AND (CodDest = '0' OR CodDest = '' OR CodDest IS NULL)";
			}

			return base.GetAll(command);
		}


		public ArticoloFreq Get(AnagKey anagKey, string codArt)
		{
			var command = GetCommandSelectAll(anagKey.Az);
			command.CommandText += string.Format(" AND AnaTipo = {0} AND AnaCod = {1} AND CodArt={2}",
				Conversions.ToSql(anagKey.Tipo),
				Conversions.ToSql(anagKey.Cod),
				Conversions.ToSql(codArt));

			// There is no CodDest filter, so when the article is listed under several destinations
			// the first row returned is taken. Returns null when none match.
			return this.GetAll(command)?.FirstOrDefault();
		}

		public ArticoloFreq Get(AnagKey anagKey, string codArt, string codDest)
		{
			var command = GetCommandSelectAll(anagKey.Az);
			command.CommandText += string.Format(" AND AnaTipo = {0} AND AnaCod = {1} AND CodArt={2} AND CodDest={3}",
				Conversions.ToSql(anagKey.Tipo),
				Conversions.ToSql(anagKey.Cod),
				Conversions.ToSql(codArt),
                Conversions.ToSql(codDest));

			return this.GetAll(command)?.FirstOrDefault();
		}

		public IEnumerable<ArticoloFreq> GetFreqs(Anag anag, string codArt)
		{
			var command = GetCommandSelectAll(anag.Key.Az);
			command.CommandText += string.Format(" AND AnaTipo = {0} AND AnaCod = {1} AND CodArt={2}",
				Conversions.ToSql(anag.Key.Tipo),
				Conversions.ToSql(anag.Key.Cod),
				Conversions.ToSql(codArt));

			return this.GetAll(command);
		}

		public void ToggleArticoloFreq(Anag anag, Articolo articolo, string codDest = "")
		{
			// Read yields an entity even for a missing key, and Exists tells the two cases apart.
			// With the default empty codDest, the new entry is one that GetAll finds when no
			// destination is given.
			var articoloFreq = this.Read(new ArticoloFreqKey(articolo.Key.Az, anag.Key.Tipo, anag.Key.Cod, codDest, articolo.Key.Cod));
			if (!articoloFreq.Exists)
			{
				articoloFreq.Qta = 1;
				this.Create(articoloFreq);
				return;
			}
			// Only Normale and Annullato swap; any other StaRec is written back unchanged.
			if (articoloFreq.StaRec == FlagStarec.Normale)
			{
				articoloFreq.StaRec = FlagStarec.Annullato;
			}
			else if (articoloFreq.StaRec == FlagStarec.Annullato)
			{
				articoloFreq.StaRec = FlagStarec.Normale;
			}
			this.Update(articoloFreq);
		}
	}
}
