/*
 * Reads the links of the agent hierarchy for the company given by codAz.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using LorleTec.Core;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbAgentiRelRepository : OneRepository<TbAgenteRel, TbAgenteRelKey>
    {
        public TbAgentiRelRepository(OneStorage storage) : base(storage) { }

        public IList<TbAgenteRel> GetAll(TbAgenteKey tbAgentePadre)
        {
            using (DbCommand command = GetCommandSelectAll(codAz))
            {
                // Returns the children of one parent, leaving out a link from the parent to
                // itself. ToList runs the query while the command is still inside the using block.
                command.CommandText += string.Format(" AND CodPadre = {0} AND CodFiglio <> {0}", tbAgentePadre.Cod.ToSql());
                return GetAll(command).ToList();
            }
        }
    }
}
