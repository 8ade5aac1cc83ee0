/*
 * Repository access to TbStrBar entities keyed by TbStrBarKey, adding nothing to the OneRepository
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
    public class TbStrBarRepository : OneRepository<TbStrBar, TbStrBarKey>
    {
        public TbStrBarRepository(OneStorage storage) : base(storage) { }
    }
}
