/*
 * Reads TbGMerc rows through the inherited OneRepository, adding one query that keeps only rows
 * some Articoli row points to through CodGMerc, limited to the inherited company code codAz.
 */
using System.Collections.Generic;
using System.Data.Common;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using BriraRa.Forms;

namespace BriraRa.Repositories
{
	internal class TbGMercRepository : OneRepository<TbGMerc, TbGMercKey>
	{
		public TbGMercRepository(OneStorage storage) : base(storage)
		{ }


		/// <summary>
		/// Only merchandise groups that some item references through CodGMerc, ordered by
		/// description.
		/// </summary>
		public IEnumerable<TbGMerc> GetUsedTbGMerc()
		{
			using (var cmd = storage.CreateCommand())
			{
				// DISTINCT collapses the join to one row per group even when many items share it,
				// and matching Az on both sides keeps other companies' items out.
				cmd.CommandText = " SELECT DISTINCT TbGMerc.* FROM TbGMerc INNER JOIN Articoli ON TbGMerc.Az = Articoli.Az AND TbGMerc.Cod = Articoli.CodGMerc WHERE TbGMerc.Az = @Az order by TbGMerc.Des asc";
				cmd.AddParameter("Az", System.Data.DbType.Int16).Value = codAz;

				return GetAll(cmd);
			}
		}				
	}
}
