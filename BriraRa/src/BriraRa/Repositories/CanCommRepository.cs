/*
 * Searches CanComm records selected through codAz, optionally keeping only those whose description
 * contains a given text.
 */
using System.Data.Common;
using LorleTec.Core;
using One.Repositories;

using BriraRa.Entities;
namespace BriraRa.Repositories
{
    public class CanCommRepository : OneRepository<CanComm, CanCommKey>
    {
        public CanCommRepository(OneStorage storage) : base(storage) { }

        public System.Collections.Generic.IEnumerable<CanComm> GetAll(string searchDes)
        {
            DbCommand command = GetCommandSelectAll(codAz);
            string where = "";

            if (!string.IsNullOrEmpty(searchDes))
            {
                where = string.Format(" Des like {0}", ("%" + searchDes + "%").ToSql());
            }

            // The condition is appended with AND, so the base select must already end in a WHERE
            // condition; a null or empty search leaves the command unchanged and returns every
            // record.
            if (!string.IsNullOrEmpty(where))
                command.CommandText = command.CommandText + " AND " + where;

            return GetAll(command);
        }
    }
}
