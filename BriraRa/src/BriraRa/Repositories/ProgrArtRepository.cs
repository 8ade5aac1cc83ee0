using System.Data.Common;
using One.Repositories;
using LorleTec.Core;
using BriraRa.Data;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
    /// <summary>
    /// DAO di accesso ai dati delle progressioni articolo
    /// </summary>
    public class ProgrArtRepository : OneRepository<ProgrArt, ProgrArtKey>
    {
        /// <summary>
        /// No behaviour beyond the base repository; it only binds ProgrArt to its key.
        /// </summary>
        public ProgrArtRepository(OneStorage storage) : base(storage)
        {
        }
    }
}
