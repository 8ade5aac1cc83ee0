/*
 * Maps a numbering record that holds a number Nr and a date, keyed by the five-part TbNumKey.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    [ModelInfo] 
    public class TbNum : OneEntity
    {
        public TbNum() : this(new TbNumKey()) { }
        public TbNum(TbNumKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbNumKey Key { get; protected set; }

        [DataProperty] public int Nr { get; set; }
        [DataProperty] public DateTime Data { get; set; }
    }

    /// <summary>
    /// This key declares its own key fields instead of using a shared composite base, and Az is
    /// flagged as the company field.
    /// </summary>
    public class TbNumKey
    {
        /// <summary>
        /// The default key is company 0, three empty strings and 0.
        /// </summary>
        public TbNumKey() : this(0, "", "", "", 0) { }
        public TbNumKey(short az, string tipo, string cod1, string cod2, int cod3)
        {
            this.Az = az;
            this.Tipo = tipo;
            this.Cod1 = cod1;
            this.Cod2 = cod2;
            this.Cod3 = cod3;
        }

        [KeyProperty(IsCompanyField = true)] public short Az { get; set; }
        [KeyProperty] public string Tipo { get; set; }
        [KeyProperty] public string Cod1 { get; set; }
        [KeyProperty] public string Cod2 { get; set; }
        [KeyProperty] public int Cod3 { get; set; }
    }
}
