/*
 * Repository access to TbPorto entities keyed by TbPortoKey, adding nothing to the OneRepository
 * base.
 */
using System.Data.Common;

using One.Core.Data;
using One.Core.Extensions;
using LorleTec.Core;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbPortoRepository : OneRepository<TbPorto, TbPortoKey>
    {
        public TbPortoRepository(OneStorage storage) : base(storage) { }
    }
}
