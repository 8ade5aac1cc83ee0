using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// Key class for Article frequency entity
    /// </summary>
    public class ArticoloFreqKey
    {
        /// <summary>
        /// Codice azienda
        /// </summary>
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        /// <summary>
        /// Tipo anagrafico arcticolo
        /// </summary>
        [KeyProperty()]
        public string AnaTipo { get; set; }

        /// <summary>
        /// Codice anagrafico articolo
        /// </summary>
        [KeyProperty()]
        public int AnaCod { get; set; }

        /// <summary>
        /// Codice destinazione anagrafico articolo
        /// </summary>
        [KeyProperty()]
        public string CodDest { get; set; }

        /// <summary>
        /// Codice articolo
        /// </summary>
        [KeyProperty()]
        public string CodArt { get; set; }

        /// <summary>
        /// Costruttore con parametri vuoti
        /// </summary>
        public ArticoloFreqKey() : this(0, "", 0, "", "") { }

        /// <summary>
        /// Costruttore con parametri specificati
        /// </summary>
        /// <param name="az">Codice azienda</param>
        /// <param name="anaTipo">Tipo anagrafico</param>
        /// <param name="anaCod">Codice anagrafico</param>
        /// <param name="codArt">Codice articolo</param>
        /// <param name="codDest">Codice destinazione</param>
        public ArticoloFreqKey(short az, string anaTipo, int anaCod, string codDest, string codArt)
        {
            // No normalisation happens here; values are stored as passed, including null strings,
            // which Equals accepts since string.Compare orders null before any string.
            Az = az;
            AnaTipo = anaTipo;
            AnaCod = anaCod;
            CodDest = codDest;
            CodArt = codArt;
        }

        /// <summary>
        /// Verify equal function
        /// </summary>
        /// <param name="obj">Object to verify</param>
        /// <returns>True if equal, false if different</returns>
        public override bool Equals(object obj)
        {
            // Any object that is not an ArticoloFreqKey, including null, compares as not equal.
            ArticoloFreqKey toCompare = obj as ArticoloFreqKey;

            if (toCompare == null)
            {
                return false;
            }

            // Az and AnaCod compare exactly, while the three string parts compare ignoring case,
            // so "abc" and "ABC" keys are equal here.
            return Az == toCompare.Az &&
                AnaCod == toCompare.AnaCod &&
                string.Compare(AnaTipo, toCompare.AnaTipo, true) == 0 &&
                string.Compare(CodDest, toCompare.CodDest, true) == 0 &&
                string.Compare(CodArt, toCompare.CodArt, true) == 0;
        }

        /// <summary>
        /// Get Hashcode function
        /// </summary>
        /// <returns>Int with the Hashcode</returns>
        public override int GetHashCode()
        {
            // The hash is built ignoring case, so keys that differ only in case hash the same,
            // matching Equals.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}-{3}-{4}", Az, AnaTipo, AnaCod, CodDest, CodArt));
        }
    }
}
