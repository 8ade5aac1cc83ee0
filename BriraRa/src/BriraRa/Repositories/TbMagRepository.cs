/*
 * Loads one company's TbMag rows filtered by AnaTipo and AnaCod, using parameters appended to the
 * base select-all command.
 */
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BriraRa.Repositories
{
	public class TbMagRepository : OneRepository<TbMag, TbMagKey>
	{
		public TbMagRepository(OneStorage storage) : base(storage)
		{ }

		public IEnumerable<TbMag> GetAll(short az, string anaTipo, int anaCod)
		{
			// A company of 0, an empty AnaTipo or an AnaCod of 0 returns an empty sequence without
			// running any query.
			if (az == 0)
				return Enumerable.Empty<TbMag>();
			if (string.IsNullOrEmpty(anaTipo) || anaCod == 0)
				return Enumerable.Empty<TbMag>();

			using (var cmd = GetCommandSelectAll(az))
			{
				cmd.CommandText += " AND AnaTipo = @AnaTipo AND AnaCod = @AnaCod;";

				cmd.AddParameter("AnaTipo", anaTipo, DbType.Object);
				cmd.AddParameter("AnaCod", anaCod, DbType.Object);

				return GetAll(cmd);
			}
		}
	}
}
