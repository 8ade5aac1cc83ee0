/*
 * Reads TbCauMag records and, through GetSign, the Esis column of a single record chosen by key.
 */
using System.Data.Common;

using One.Core.Data;
using One.Core.Extensions;
using LorleTec.Core;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbCauMagRepository : OneRepository<TbCauMag, TbCauMagKey>
    {
        public TbCauMagRepository(OneStorage storage) : base(storage) { }

        public string GetSign(TbCauMagKey key)
        {
            // Az is cast to int before ToSql, while Cod goes through ToSql directly.
            return storage.ExecuteScalar<string>(string.Format("SELECT Esis FROM TbCauMag WHERE Az = {0} AND Cod = {1}", ((int)key.Az).ToSql(), key.Cod.ToSql()));
        }
    }
}
