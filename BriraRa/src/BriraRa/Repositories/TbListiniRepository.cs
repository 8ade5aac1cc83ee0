/*
 * Returns the distinct TbListini headers that have a Listini row for the given article in its
 * company, with AnaCod 0 and a DaData to AData range covering today, sorted by description.
 */
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BriraRa.Repositories
{
	public class TbListiniRepository : OneRepository<TbListino, TbListinoKey>
	{        
        public TbListiniRepository(OneStorage storage) : base(storage) { }

        public IEnumerable<TbListino> GetAll(Articolo articolo)
        {
            // The time part is dropped, so the comparisons use midnight of today and a range
            // ending today still matches.
            DateTime today = DateTime.Now.Date;
            using (DbCommand cmd = storage.CreateCommand( @"SELECT DISTINCT TbListini.* FROM Listini 
                  INNER JOIN TbListini ON 
                    Listini.Az = TbListini.Az AND Listini.Cod = TbListini.Cod 
                  WHERE AnaCod = 0 AND Listini.Az = @p0 AND CodArt = @p1 AND DaData <= @p2 AND AData >= @p3
                  ORDER BY TbListini.Des", articolo.Key.Az, articolo.Key.Cod, today, today))
                return GetAll(cmd);
        }
	}
}
