using One.Core.Data;
using One.Repositories;
using System.Data.Common;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    /// <summary>
    /// Repository delle tabelle tipi del sistema
    /// </summary>
    public class TbTipiAttRepository : OneRepository<TbTipiAtt, TbTipiAttKey>
    {
        public TbTipiAttRepository(OneStorage storage) : base(storage) { }
    }
}
