/*
 * Repository access to TbCamp entities keyed by TbCampKey, adding nothing to the base.
 */
using System.Data.Common;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbCampRepository : OneRepository<TbCamp, TbCampKey>
    {
        public TbCampRepository(OneStorage storage) : base(storage)
        {
        }
    }
}
