/*
 * Maps a record holding a number and a date, keyed by company, code, year and series through
 * TbNumeKey.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    [ModelInfo] 
    public class TbNume : OneEntity
    {
        [CompositeKeyProperty]
        public TbNumeKey Key { get; set; }
        [DataProperty] public int Nr { get; set; }
        [DataProperty] public DateTime Data { get; set; }

        /// <summary>
        /// Passes the same values the TbNumeKey default constructor uses: company 0, empty code,
        /// year 0 and empty series.
        /// </summary>
        public TbNume() : this(new TbNumeKey(0, "", 0, "")) { }
        public TbNume(TbNumeKey key)
        {
            Key = key;
        }
    }

    public class TbNumeKey
    {
        public TbNumeKey() : this(0, "", 0, "") { }
        public TbNumeKey(short az, string cod, short anno, string serie)
        {
            this.Az = az;
            this.Cod = cod;
            this.Anno = anno;
            this.Serie = serie;
        }
        [KeyProperty(IsCompanyField = true)] public short Az { get; set; }
        [KeyProperty] public string Cod { get; set; }
        [KeyProperty] public short Anno { get; set; }
        [KeyProperty] public string Serie { get; set; }
    }
}
