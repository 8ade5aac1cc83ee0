/*
 * Repository access to TbClsAna entities keyed by TbClsAnaKey, adding nothing to the base.
 */
using System.Data.Common;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbClsAnaRepository : OneRepository<TbClsAna, TbClsAnaKey>
    {
        public TbClsAnaRepository(OneStorage storage) : base(storage)
        {
        }
    }
}
