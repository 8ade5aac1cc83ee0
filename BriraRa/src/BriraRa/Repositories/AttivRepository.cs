/*
 * Reads Attiv rows for a company. GetAll narrows the base select to a DataPre range and,
 * optionally, one contact, newest first. MaxCod returns the highest Cod for a company and PartId.
 */
using One.Repositories;
using BriraRa.Data;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class AttivRepository : OneRepository<Attiv, AttivKey>
    {
        public AttivRepository(OneStorage storage) : base(storage)
        {
        }

        public IEnumerable<Attiv> GetAll(DateTime fromDate, DateTime toDate, ContattoKey contattoKey = null)
        {
            using (var command = GetCommandSelectAll(codAz))
            {
                // Both date bounds are inclusive, so a row dated exactly toDate is returned. The
                // optional contact filter is appended next and ORDER BY last, so it stays at the
                // end of the statement.
                command.CommandText += $" AND DataPre >= {fromDate.ToSql()} AND DataPre <= {toDate.ToSql()}";

                if (contattoKey != null)
                {
                    command.CommandText += $" AND CodCont = {contattoKey.Cod.ToSql()}";
                }

                command.CommandText += " ORDER BY DataPre DESC";

                return GetAll(command);
            }
        }

        public int MaxCod(short az, string partId)
        {
            using (var command = storage.CreateCommand("SELECT Max(Cod) FROM Attiv WHERE Az = @p0 AND PartId = @p1",
                                                        az, partId))
            {
                return storage.ExecuteScalar<int>(command);
            }
        }
    }
}
