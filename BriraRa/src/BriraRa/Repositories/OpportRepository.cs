/*
 * Repository access to Opport entities keyed by OpportKey, adding nothing to the OneRepository
 * base.
 */
using One.Core.Data;
using One.Repositories;
using System.Data.Common;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class OpportRepository : OneRepository<Opport, OpportKey>
    {
        public OpportRepository(OneStorage storage) : base(storage) { }
    }
}
