using System;
using BriraRa.Constants;
using BriraRa.Repositories;
using One.Core.Data;
using One.Common.Entities;

namespace BriraRa.Entities
{
    /// <summary>
    /// oggetto articolo.
    /// </summary>
    [ModelInfo("Articoli")]
    public partial class Articolo : OneEntity, IComparable<Articolo>
    {
        /// <summary>
        /// Static so that the field initializer in the other partial file can reference it.
        /// </summary>
        private static readonly Func<bool> inPromoDefaultInitializer = () => false;

        /// <summary>
        /// Articolo vuoto
        /// </summary>
        public static readonly Articolo Empty = new Articolo();

        private HasOneRelation<ProgrArt> progrArt;

        /// <summary>
        /// One cache per list kind, each remembering only the last request.
        /// </summary>
        private ListinoCache listinoCache;
        private ListinoCache listinoAcqCache;
        private ListinoCache listinoMinCache;

        /// <summary>
        /// Inizializza una nuova instanza della classe.
        /// </summary>
        public Articolo() : this(new ArticoloKey())
        {
        }

        /// <summary>
        /// Inizializza il nuovo articolo
        /// </summary>
        /// <param name="key">
        /// chiave
        /// </param>
        public Articolo(ArticoloKey key) : this(key, new Listino())
        {
        }

        /// <summary>
        /// rappresentazione sotto forma di stringa
        /// </summary>
        /// <returns>
        /// Descrizione (Codice)
        /// </returns>
        public override string ToString()
        {
            return $"{Des} ({Key.Cod})";
        }

        /// <summary>
        /// cache per listino x art
        /// </summary>
        private class ListinoCache
        {
            public ListinoCache(){}

            public string CodLis { get; private set; }

            public Anag Anag { get; private set; }

            public Listino Listino { get; private set; }

            public DateTime Data { get; private set; }

            public bool IsValid(string codLis, Anag anag, DateTime data)
            {
                // Codes match ignoring case, with null equal to "". The date must match exactly,
                // time included.
                return string.Compare(CodLis ?? "", codLis ?? "", true) == 0
                       && Equals(anag, Anag)
                       && Data == data;
            }

            public void CacheValue(Listino value, string codLis, Anag anag, DateTime data)
            {
                Listino = value;

                CodLis = codLis;
                Anag = anag;
                Data = data;
            }
        }

        /// <summary>
        /// cache per frequenza x art
        /// </summary>
        private class ArticoloFreqCache
        {
            /// <summary>
            /// ultima anagrafica richiesta
            /// </summary>
            public Anag Anag { get; private set; }

            /// <summary>
            /// ultima destinazione richiesta
            /// </summary>
            public string CodDest { get; private set; }

            /// <summary>
            /// ultimo valore richiesto
            /// </summary>
            public ArticoloFreq ArticoloFreq { get; private set; }

            /// <summary>
            /// controlla se la cache è valida
            /// </summary>
            /// <param name="anag"></param>
            /// <param name="codDest"></param>
            /// <returns></returns>
            public bool IsValid(Anag anag, string codDest)
            {
                // Destinations match ignoring case, with null equal to "".
                return string.Compare(CodDest ?? "", codDest ?? "", true) == 0
                    && Equals(anag, Anag);
            }

            /// <summary>
            /// memorizza il valore per mantenerlo in cache
            /// </summary>
            public void CacheValue(ArticoloFreq value, Anag anag, string codDest)
            {
                ArticoloFreq = value;
                CodDest = codDest;
                this.Anag = anag;
            }
        }

        /// <summary>
        /// Restituisce il listino corrispondente al listino passato. In questo caso non c'è dipendenza con gerarchia cliente/zone
        /// </summary>
        /// <param name="codLis">codice listino</param>
        /// <param name="data">data effettiva del listino</param>
        /// <param name="anag">codice anagrafica</param>
        /// <returns>In caso d'errore o listino non disponibile restituisce il listino vuoto</returns>
        public Listino GetListinoVen(string codLis, Anag anag, DateTime data)
        {
            // Without a customer, sales pricing skips lookup and cache entirely. Purchase and
            // minimum pricing still look up with a null customer.
            if (anag == null)
            {
                return DefaultListino;
            }
            else
            {
                // Only sales pricing asks for discounts.
                return GetListino(ref listinoCache, codLis, anag, data, true);
            }
        }

        /// <summary>
        /// Restituisce il listino di acquisto corrispondente al listino passato. In questo caso non c'è dipendenza con gerarchia cliente/zone
        /// </summary>
        /// <param name="codLis">codice listino</param>
        /// <param name="data">data effettiva del listino</param>
        /// <param name="anag">codice anagrafica</param>
        /// <returns>In caso d'errore o listino non disponibile restituisce il listino vuoto</returns>
        public Listino GetListinoAcq(string codLis, Anag anag, DateTime data)
        {
            return GetListino(ref listinoAcqCache, codLis, anag, data, false);
        }

        /// <summary>
        /// Restituisce il listino di acquisto corrispondente prezzo minimo 
        /// </summary>
        /// <param name="codLis">codice listino</param>
        /// <param name="data">data effettiva del listino</param>
        /// <returns></returns>
        public Listino GetListinoMin(string codLis, Anag anag, DateTime data)
        {
            return GetListino(ref listinoMinCache, codLis, anag, data, false);
        }

        /// <summary>
        /// Implementazione di get listino per vendita, acquisto o prezzo minimo 
        /// </summary>
        /// <returns></returns>
        private Listino GetListino(ref ListinoCache cache,
            string codLis,
            Anag anag,
            DateTime data,
            bool getSconti = true)
        {
            Listino listino = null;

            #region lettura da cache

            // Passed by ref so the new cache is stored in the caller's field. A fresh cache is
            // never checked for validity.
            if (cache == null)
            {
                cache = new ListinoCache();
            }
            else if (cache.IsValid(codLis, anag, data))
            {
                listino = cache.Listino;
            }

            #endregion lettura da cache

            // "#Nascondi" wins even over a cached hit and always yields the empty list.
            if (string.Compare(codLis, "#Nascondi", true) == 0)
            {
                listino = Listino.Empty;
            }

            /*
                * #CostMed, #CostUlt come stringa nel campo lis dell'anagrafica
                * Devo ricercare il prezzo nella tabella progrart (costmed o costult)
                */
            if (listino == null)
            {
                // The cost codes read the cost from ProgrArt rather than the price repository. If
                // no ProgrArt exists, the result becomes the empty list.
                if (string.Compare(codLis, "#CostMed", true) == 0)
                {
                    ProgrArtRepository progrartRep = new ProgrArtRepository((One.Repositories.OneStorage)storage);
                    ProgrArt progrArt = progrartRep.Read(new ProgrArtKey(Key.Az, Key.Cod));

                    if (progrArt != null && progrArt.Exists)
                    {
                        listino = new Listino();
                        listino.Exists = true;
                        listino.Prz = progrArt.CostMed;
                    }
                }
                else if (string.Compare(codLis, "#CostUlt", true) == 0)
                {
                    ProgrArtRepository progrartRep = new ProgrArtRepository((One.Repositories.OneStorage)storage);
                    ProgrArt progrArt = progrartRep.Read(new ProgrArtKey(Key.Az, Key.Cod));

                    if (progrArt != null && progrArt.Exists)
                    {
                        listino = new Listino();
                        listino.Exists = true;
                        listino.Prz = progrArt.CostUlt;
                    }
                }
                else
                {
                    ListiniRepository listinoRepository = new ListiniRepository((One.Repositories.OneStorage)storage);
                    // Prices are always looked up for quantity 1 and the normal gift type.
                    listino = listinoRepository.Get(codLis, CodUm, anag, this, data, 1m, TipiOmag.Normale, getSconti);
                }
            }

            if (listino == null)
            {
                // Callers never receive null.
                listino = Listino.Empty;
            }

            // Empty results are cached too, so a missing list is not queried again for the same
            // code, customer and date.
            cache.CacheValue(listino, codLis, anag, data);
            return listino;
        }

        public override void BindTo(One.Core.Data.ILocalStorage storage)
        {
            base.BindTo(storage);

            // Replaces the default-false promotion flag. Rebinding creates a new Lazy, so InPromo
            // is queried again.
            inPromo = new Lazy<bool>(() => new PromoRepository((One.Repositories.OneStorage)storage).InPromo(Key));
            progrArt = new HasOneRelation<ProgrArt>(() => new ProgrArtRepository((One.Repositories.OneStorage)storage).Read(new ProgrArtKey(Key.Az, Key.Cod)));
        }

        /// <summary>
        /// Legge le informazioni di compatibilità del magazzino di esistenza e disponibilità
        /// </summary>
        private void ReadEsisMag()
        {
            try
            {
                // Without a code or warehouse, all quantities are zero and no query runs.
                if (Key.Cod != null && Key.Cod != "" && MagazEsi != 0)
                {
                    new ProgrMagRepository(Application.Current.One).GetEsisMag(
                       Key.Az, MagazEsi, Key.Cod, out artEsis, out artEsisDisp, out artQtaOA, out artQtaOV);

                }
                else
                {
                    artEsis = 0;
                    artEsisDisp = 0;
                    artQtaOV = 0;
                    artQtaOA = 0;
                }

                // Set only after a successful read. If the repository throws, the next property
                // access retries.
                esisDataUpdated = true;
            }
            catch
            {
                throw;
            }
        }

        public int CompareTo(Articolo other)
        {
            if (other == null)
            {
                // Null sorts before any article.
                return 1;
            }
            else
            {
                // Orders by code alone, ignoring case. Equals compares the whole key, so two
                // articles can compare as 0 without being equal.
                return string.Compare(Key.Cod, other.Key.Cod, true);
            }
        }

        public override bool Equals(object obj)
        {
            var tmpArt = obj as Articolo;

            if (tmpArt == null)
            {
                return false;
            }

            // Equality and hash both come from Key alone and must stay in step.
            return Key.Equals(tmpArt.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
