/*
 * Links a parent code to a child code within one Az, using a three-part key. Equality and hashing
 * on the key ignore case, and the entity's equality and hash both defer to the key. As a result,
 * two TbAgenteRel instances with the same key compare as equal, whatever the rest of their state.
 */
using One.Core.Data;
using One.Common.Entities;
using System;

namespace BriraRa.Entities
{
    public class TbAgenteRelKey
    {
        /// <summary>
        /// IsCompanyField marks Az as the company part of the key.
        /// </summary>
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string CodPadre { get; set; }

        [KeyProperty]
        public string CodFiglio { get; set; }

        public TbAgenteRelKey() : this(0, string.Empty, string.Empty)
        {
        }

        public TbAgenteRelKey(short az, string codPadre, string codFiglio)
        {
            Az = az;
            CodPadre = codPadre;
            CodFiglio = codFiglio;
        }

        public override bool Equals(object obj)
        {
            TbAgenteRelKey other = obj as TbAgenteRelKey;
            if (other == null)
                return false;
            // string.Compare with ignoreCase true uses the current culture, so "ab" and "AB"
            // match. Two null codes also match.
            return (Az == other.Az) && (string.Compare(CodPadre, other.CodPadre, true) == 0) && (string.Compare(CodFiglio, other.CodFiglio, true) == 0);
        }

        public override int GetHashCode()
        {
            // This hash ignores the case of the strings, as Equals does.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}", Az, CodPadre, CodFiglio));
        }

        public override string ToString()
        {
            // The type name goes first. For example, Az 1, CodPadre "A", CodFiglio "B" gives
            // "[TbAgenteRelKey: Az=1, CodPadre=A, CodFiglio=B]".
            return string.Format("[{3}: Az={0}, CodPadre={1}, CodFiglio={2}]", Az, CodPadre, CodFiglio, GetType().Name);
        }
    }

    [ModelInfo("TbAgentiRel")]
    public class TbAgenteRel : OneEntity
    {
        [CompositeKeyProperty]
        public TbAgenteRelKey Key { get; protected set; }

        public TbAgenteRel() : this(new TbAgenteRelKey())
        {
        }

        public TbAgenteRel(TbAgenteRelKey key)
        {
            Key = key;
        }

        public override string ToString()
        {
            return string.Format("TbAgenteRel ({0})", Key);
        }

        public override bool Equals(object obj)
        {
            TbAgenteRel other = obj as TbAgenteRel;
            // The cast to object turns this into a plain reference test for null.
            if ((object)other == null)
                return false;

            // object.Equals returns true when both keys are null, and otherwise calls the key's
            // case-insensitive Equals.
            return object.Equals(this.Key, other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
