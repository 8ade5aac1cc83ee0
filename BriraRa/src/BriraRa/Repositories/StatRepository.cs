/*
 * Lists statistics by walking every stat view, keeping the views whose dimension definitions match
 * a meta tag, reading the Stat each one points to, and dropping repeats. GetAllForAnag and
 * GetAllForArticolo are fixed-filter wrappers over GetAll.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using One.Repositories;
using LorleTec.Core;
using BriraRa.Core;
using BriraRa.Data;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
    /// <summary>
    /// DAO di accesso ai dati delle statistiche
    /// </summary>
    public class StatRepository : OneRepository<Stat, StatKey>
    {
        public StatRepository(OneStorage storage) : base(storage)
        {
        }

        #region Funzioni di ricerca
        public IEnumerable<Stat> GetAllForAnag()
        {
            return GetAll("anag.cod");
        }

        public IEnumerable<Stat> GetAllForArticolo()
        {
            return GetAll("articoli.cod");
        }

        public IEnumerable<Stat> GetAll(string filterMeta)
        {
            try
            {
                // The view repository is built on this repository's storage.
                StatVisteRepository svisteDAO = new StatVisteRepository((OneStorage)this.storage);
                List<Stat> list = new List<Stat>();
                foreach (StatVista statVista in svisteDAO.GetAll())
                {
                    // A null or empty filter keeps every view. Otherwise a view passes when any
                    // DefDims entry has a Meta equal to filterMeta, ignoring case, with a null
                    // Meta compared as "".
                    if (string.IsNullOrEmpty(filterMeta) ||
                        statVista.DefDims.FirstOrDefault(defDim => string.Compare(defDim.Value.Meta ?? "", filterMeta, true) == 0) != null)
                    {
                        Stat stat = Read(new StatKey(statVista.Key.Az, statVista.Key.CodStat));
                        // Several views can name the same stat, so a Stat is added only if no
                        // listed item has the same Az and Cod. The first occurrence wins and the
                        // original order is kept.
                        if(list.FirstOrDefault(item => item.Key.Az == statVista.Key.Az && item.Key.Cod == stat.Key.Cod) == null)
                            list.Add(stat); 
                    }
                }
                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
