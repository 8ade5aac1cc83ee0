/*
 * Maps a document-type record to storage through the data attributes and classifies it by its
 * DocTipo code. The predicates read DocTipo ignoring case, treat null as empty, and test it
 * against fixed sets of codes for generic, purchase, sale and fiscal documents. The static
 * GetDocTipoShortDes turns a code into a short label for display, without needing an instance.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{        
    [ModelInfo] 
    public class TbDocTipo : OneEntity
    {
        [CompositeKeyProperty]
        public TbDocTipoKey Key { get; protected set; }
        [DataProperty] public string Des { get; set; }
        [DataProperty] public string DesSint { get; set; }
        [DataProperty] public string DocTipo { get; set; }
        [DataProperty] public string CodNume { get; set; }
        [DataProperty] public byte IdIcona { get; set; }
        [DataProperty] public string PropSerie { get; set; }
        [DataProperty] public string CodCau { get; set; }
        [DataProperty] public int CodMag { get; set; }
        [DataProperty] public int CodMagContr { get; set; }
        [DataProperty] public string AnaTipo { get; set; }
        [DataProperty] public int AnaCod { get; set; }
        [DataProperty] public byte NrCopie { get; set; }
        /// <summary>
        /// Holds one of the FlagInvio byte codes, whose comments refer to this field.
        /// </summary>
        [DataProperty] public byte FlgInvio { get; set; }
        [DataProperty] public bool InvEmAge { get; set; }
        [DataProperty] public string CodDocPro { get; set; }
        /// <summary>
        /// The default constructor starts from an empty key, with company 0 and an empty code.
        /// </summary>
        public TbDocTipo() : this (new TbDocTipoKey()) { }
        public TbDocTipo(TbDocTipoKey key)
        {
            Key = key;
        }
        public bool IsGeneric()
        {
            var docTipo = (this.DocTipo ?? "").ToUpper();
            switch (docTipo) {
                case "NP":
                case "MM":
                    return true;
            }
            return false;                
        }
        public bool IsAcq()
        {
            var docTipo = (this.DocTipo ?? "").ToUpper();
            switch (docTipo) {
                case "OA":
                case "FA":
                case "BA":
                    return true;
            }
            return false;
        }
        /// <summary>
        /// PV counts as a sale here and also as non-fiscal in IsFiscal.
        /// </summary>
        public bool IsVen()
        {
            var docTipo = (this.DocTipo ?? "").ToUpper();
            switch (docTipo) {
                case "OV":
                case "FV":
                case "BV":
                case "PV":
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Only PV, OV and OA count as non-fiscal; every other code returns true, including null,
        /// empty or unknown ones.
        /// </summary>
        public bool IsFiscal()
        {
            var docTipo = (this.DocTipo ?? "").ToUpper();
            switch (docTipo) {
                case "PV":
                case "OV":
                case "OA":
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Only OV, FV, BV and PV get a label; any other code comes back unchanged in its own
        /// casing, and null stays null.
        /// </summary>
        public static string GetDocTipoShortDes(string docTipo)
        {
            switch ((docTipo ?? "").ToUpper()) {
                case "OV":
                    return "Ord.";
                case "FV":
                    return "Fatt.";
                case "BV":
                    return "Ddt";
                case "PV":
                    return "Prev.";
            }
            return docTipo;
        }
    }   
}
