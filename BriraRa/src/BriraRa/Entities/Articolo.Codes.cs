/*
 * Holds an article's identity, descriptive and unit data, image name, attached files and warehouse
 * availability figures. The availability getters read stock through ReadEsisMag only when
 * esisDataUpdated is false, then keep the figures until MagazEsi is set again. InPromo and
 * ProgrArt are read lazily through loaders that BindTo installs, so BindTo must run before those
 * values reflect stored data.
 */
using System;
using System.Collections.Generic;
using BriraRa.Repositories;
using System.Linq;
using One.Core.Data;

namespace BriraRa.Entities
{
    // Parte della classe Articolo che gestisce i codici
    public partial class Articolo : IComparable<Articolo>
    {
        /// <summary>
        /// Starts with an initializer that returns false, so InPromo is false until BindTo replaces
        /// this with a repository lookup.
        /// </summary>
        private Lazy<bool> inPromo = new Lazy<bool>(inPromoDefaultInitializer);
        private string nomeImmagine = "";

        /// <summary>
        /// The image name comes from the code and is lowercased by the NomeImmagine setter, e.g.
        /// code "AB12" gives "ab12.jpg"; with a null or empty code it stays "".
        /// </summary>
        public Articolo(ArticoloKey key, Listino defaultListino)
        {
            Key = key;
            DefaultListino = defaultListino;

            // #26192 Ricava il nome dell'immagine
            if (!string.IsNullOrEmpty(key.Cod))
            {
                NomeImmagine = string.Format("{0}.jpg", key.Cod); // #44895
            }
        }

        #region Key

        /// <summary>
        /// Equals, GetHashCode and CompareTo all use this key, so two instances with equal keys
        /// count as the same article.
        /// </summary>
        [CompositeKeyProperty]
        public ArticoloKey Key { get; protected set; }

        public string CodArt => Key.Cod;

        #endregion Key

        #region Codici

        [DataProperty] public string Des { get; set; }
        [DataProperty] public string DesAna { get; set; }
        [DataProperty] public string CodUm { get; set; }
        [DataProperty] public string CodUmVen { get; set; }
        [DataProperty] public string CodUmAcq { get; set; }
        [DataProperty] public string CodUmPrzVen { get; set; }
        [DataProperty] public string CodUmPrzAcq { get; set; }
        [DataProperty] public decimal QtaConf { get; set; }
        [DataProperty] public decimal QtaMinOrd { get; set; }
        [DataProperty] public string CodIva { get; set; }
        [DataProperty] public string CodGMerc { get; set; }
        [DataProperty] public string CodSGMerc { get; set; }
        [DataProperty] public string CodRagr1 { get; set; }
        [DataProperty] public string CodClsSco { get; set; }
        [DataProperty] public string DepAli { get; set; }
        [DataProperty] public bool Esaur { get; set; }
        [DataProperty] public bool GesLotti { get; set; }
        [DataProperty] public bool GesMatr { get; set; }
        [DataProperty] public byte GesKit { get; set; }
        [DataProperty] public string CodAlt { get; set; }
        [DataProperty] public string CodCls { get; set; }

        /// <summary>
        /// Zero means no warehouse has been set, so the getter falls back to the current profile's
        /// warehouse code, and setting 0 restores that fallback.
        /// </summary>
        public int MagazEsi
        {
            get => magazEsi != 0 ? magazEsi : Application.Current.CurrentProfile.TbMag.Key.Cod;
            set
            {
                magazEsi = value;
                // Marks the cached stock figures as stale, so the next availability read reloads
                // them for the new warehouse.
                esisDataUpdated = false;
            }
        }

        public string Gruppo { get; set; }

        /// <summary>
        /// Stored lowercased; null stays null rather than becoming "".
        /// </summary>
        public string NomeImmagine
        {
            get => nomeImmagine;
            protected set
            {
                if (value != null)
                {
                    nomeImmagine = value.ToLower();
                }
                else
                {
                    nomeImmagine = null;
                }
            }
        }

        private List<FileRig> filesRig;

        /// <summary>
        /// Creates the list on first access and returns a read-only view of that list, so files
        /// added later are visible through it.
        /// </summary>
        public IReadOnlyList<FileRig> FilesRig
        {
            get
            {
                if (filesRig == null)
                {
                    filesRig = new List<FileRig>();
                }

                return filesRig.AsReadOnly();
            }
        }

        public void AddFilesRig(FileRig rig)
        {
            if (filesRig == null)
            {
                filesRig = new List<FileRig>();
            }

            filesRig.Add(rig);

            // Only the first attached file replaces the code-based image name with its Url; later
            // files leave the name unchanged.
            if (filesRig.Count == 1)
            {
                NomeImmagine = rig.Url;
            }
        }

        public bool Preferito { get; set; }

        #endregion Codici

        #region Listino

        public Listino DefaultListino { get; private set; }

        #endregion Listino

        #region Testata

        /// <summary>
        /// Cached stock figures, filled by ReadEsisMag and set to zero when the code is empty or
        /// the warehouse is 0.
        /// </summary>
        private int magazEsi;
        private decimal artEsis;
        private decimal artEsisDisp;
        private decimal artQtaOA;
        private decimal artQtaOV;

        /// <summary>
        /// Disponibile (mai nullo)
        /// </summary>
        public decimal Disp
        {
            get
            {
                if (!esisDataUpdated)
                {
                    ReadEsisMag();
                }

                // Negative order quantities are clamped to zero, e.g. disp 10, OA 5, OV 3 gives
                // 12, while OA -2 adds nothing.
                return artEsisDisp + Math.Max(artQtaOA, 0) - Math.Max(artQtaOV, 0);
            }
        }

        /// <summary>
        /// Disponibilità esistenza di magazzino (mai nullo)
        /// </summary>
        public decimal DispEsis
        {
            get
            {
                if (!esisDataUpdated)
                {
                    ReadEsisMag();
                }

                return artEsisDisp;
            }
        }

        /// <summary>
        /// Disponibilità effettiva (positiva)
        /// </summary>
        public decimal DispEffettiva
        {
            get
            {
                if (!esisDataUpdated)
                {
                    ReadEsisMag();
                }

                // Ignores incoming purchase orders, e.g. disp 10 with OV 3 gives 7.
                return artEsisDisp - Math.Max(0, artQtaOV);
            }
        }

        /// <summary>
        /// Disponibilità totale per ordini in vendita (mai positivo)
        /// </summary>
        public decimal DispQtaTotOrdVen
        {
            get
            {
                if (!esisDataUpdated)
                {
                    ReadEsisMag();
                }

                return artQtaOV;
            }
        }

        /// <summary>
        /// Disponibilità totale per ordini in acquisto (mai negativo)
        /// </summary>
        public decimal DispQtaTotOrdAcq
        {
            get
            {
                if (!esisDataUpdated)
                {
                    ReadEsisMag();
                }

                return artQtaOA;
            }
        }

        /// <summary>
        /// Only ReadEsisMag sets this to true and only the MagazEsi setter sets it back to false,
        /// so the figures stay cached for the object's life unless the warehouse changes.
        /// </summary>
        private bool esisDataUpdated;

        public bool InPromo => inPromo.Value;

        /// <summary>
        /// The relation is created in BindTo, so this property must be read only after binding.
        /// </summary>
        public ProgrArt ProgrArt => progrArt.Value;

        #endregion Testata
    }
}
