/*
 * Reads agents and navigates their hierarchy through TbAgentiRelRepository links. GetAllFigli
 * turns a list of links into the child agents, and ReadTbAgentePadre goes from a child to its
 * parent agent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;

using One.Core.Data;
using One.Repositories;
using LorleTec.Core;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    public class TbAgentiRepository : OneRepository<TbAgente, TbAgenteKey>
    {
        public TbAgentiRepository(OneStorage storage) : base(storage) { }

        internal IEnumerable<TbAgente> GetAllFigli(IList<TbAgenteRel> agentiRel)
        {
            using (DbCommand command = GetCommandSelectAll(codAz))
            {
                // Builds a comma-separated list of child codes, each rendered by ToSql; two links
                // give two codes joined by ', '.
                string inClause = "";
                foreach (var item in agentiRel)
                {
                    if (!string.IsNullOrEmpty(inClause))
                    {
                        inClause += ", ";
                    }
                    inClause += string.Format("{0}", item.Key.CodFiglio.ToSql());
                }
                if (!string.IsNullOrEmpty(inClause))
                {
                    command.CommandText += string.Format(" AND Cod IN ({0})", inClause);
                }
                else
                {
                    // An empty link list gives an always-false condition, so no agents are
                    // returned and no empty IN list is written.
                    command.CommandText += " AND 1=0";
                }
                return GetAll(command);
            }
        }

        /// <summary>
        /// Returns the first agent linked to the this one in the tree, return null when the passed agent has no parent.
        /// </summary>
        internal TbAgente ReadTbAgentePadre(TbAgenteKey tbAgenteFiglioKey)
        {
            TbAgente parent = null;
            // The link repository shares this storage; the cast requires storage to be a
            // OneStorage.
            TbAgentiRelRepository objRelRepo = new TbAgentiRelRepository((OneStorage)storage);
            // Finds links where this agent is the child, excluding self-links. If several exist,
            // the first one the query returns decides the parent.
            TbAgenteRel tbAgenteRel = objRelRepo.Query().Where(e => e.Key.Az == tbAgenteFiglioKey.Az && e.Key.CodFiglio == tbAgenteFiglioKey.Cod 
                                                                && e.Key.CodPadre != tbAgenteFiglioKey.Cod)
                                                                .FirstOrDefault();
            if (tbAgenteRel != null)
                parent = Read(new TbAgenteKey(tbAgenteRel.Key.Az, tbAgenteRel.Key.CodPadre));

            return parent;
        }
    }
}
