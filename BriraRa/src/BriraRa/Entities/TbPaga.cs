/*
 * Maps a record keyed by a company and a string code, with Des and a discount Sco; Tipo is tied to
 * schema version 5 and Rating to version 13.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    [ModelInfo] 
    public class TbPaga : OneEntity
    {        
        public TbPaga() : this(new TbPagaKey()) { }
        public TbPaga(TbPagaKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbPagaKey Key { get; protected set; }
        [DataProperty] public string Des { get; set; }
        [DataProperty] public decimal Sco { get; set; }
        /// <summary>
        /// @obsolete: non viene più usato (era utilizzato dalla procedura di invio mobile app (evasie_mag/MANDA_DOCMAG_EXE)
        /// <br/> @Deprecated
        /// </summary>
        [DataProperty(FromSchemaVersion = 5)]
        public Constants.TipiPaga Tipo { get; set; }

        [DataProperty(FromSchemaVersion = 13)]
        public double Rating { get; set; }

        /// <summary>
        /// For example, Des "Rimessa" with Cod "R1" gives "Rimessa (R1)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", Des, Key.Cod);
        }

        /// <summary>
        /// Two records are equal when their keys are equal, whatever their other fields hold; a
        /// null or non-TbPaga argument gives false.
        /// </summary>
        public  override bool Equals(object obj)
        {
            var other = obj as TbPaga;
            if (other == null) return false;
            return Key.Equals(other.Key);
        }

        /// <summary>
        /// Hashes only the key, which matches Equals, so records with equal keys land in the same
        /// hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    public class TbPagaKey : CompositeKeyAzCodAsString
    {
        public TbPagaKey() : this(0, "") { }
        public TbPagaKey(short az, string cod) : base(az, cod) { }
    }
}
