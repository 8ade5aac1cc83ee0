/*
 * Defines an entity with a seven-part key (Az, AnaTipo, AnaCod, Anno, Serie, Num, CodAge) and one
 * data column, RigaExt. Every instance binds itself to the application's One object during
 * construction. Unlike the case-insensitive keys elsewhere, this key compares its strings with ==,
 * so it is case-sensitive. Its hash follows the same fields in the same order.
 */
using One.Common;
using One.Core.Data;
using BriraRa.Entities;
using One.Common.Entities;

namespace BriraRa.Entities
{
    [ModelInfo]
    public class ScadenAge : OneEntity
    {
        /// <summary>
        /// The private setter means only this class can assign the key.
        /// </summary>
        [CompositeKeyProperty]
        public ScadenAgeKey Key { get; private set; }

        [DataProperty]
        public int RigaExt { get; set; }

        public ScadenAge() : this(new ScadenAgeKey()) { }

        public ScadenAge(ScadenAgeKey key)
        {
            this.Key = key;
            // BindTo runs in every constructor path, including the parameterless one.
            // BriraRa.Application.Current must therefore be available whenever a ScadenAge is
            // created.
            BindTo(BriraRa.Application.Current.One);
        }
    }

    public class ScadenAgeKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }
        [KeyProperty]
        public string AnaTipo { get; set; }
        [KeyProperty]
        public int AnaCod { get; set; }
        [KeyProperty]
        public short Anno { get; set; }
        [KeyProperty]
        public string Serie { get; set; }
        [KeyProperty]
        public int Num { get; set; }
        [KeyProperty]
        public string CodAge { get; set; }


        /// <summary>
        /// The default key has all numbers 0 and all strings "".
        /// </summary>
        public ScadenAgeKey() : this(0, "", 0, 0, "", 0, "") { }

        public ScadenAgeKey(short Az, string AnaTipo, int AnaCod, short Anno, string Serie, int Num, string CodAge)
        {
            this.Az = Az;
            this.AnaTipo = AnaTipo;
            this.AnaCod = AnaCod;
            this.Anno = Anno;
            this.Serie = Serie;
            this.Num = Num;
            this.CodAge = CodAge;
        }

        /// <summary>
        /// This overload reads otherScaden's fields directly, so it needs a non-null argument. The
        /// object overload below checks for null before calling it.
        /// </summary>
        public bool Equals(ScadenAgeKey otherScaden)
        {
            // string == is ordinal and case-sensitive, so Serie "a" and "A" make different keys.
            return (Az == otherScaden.Az &&
                    AnaTipo == otherScaden.AnaTipo &&
                    AnaCod == otherScaden.AnaCod &&
                    Anno == otherScaden.Anno &&
                    Serie == otherScaden.Serie &&
                    Num == otherScaden.Num &&
                    CodAge == otherScaden.CodAge
                );
        }

        public override bool Equals(object obj)
        {
            ScadenAgeKey other = obj as ScadenAgeKey;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing.
            unchecked
            {
                // Each field folds in as hash*31 + field hash, starting from 17. A null string
                // contributes 0, so equal keys, nulls included, hash the same.
                int hash = 17;
                hash = hash * 31 + Az.GetHashCode();
                hash = hash * 31 + (AnaTipo == null ? 0 : AnaTipo.GetHashCode());
                hash = hash * 31 + AnaCod.GetHashCode();
                hash = hash * 31 + Anno.GetHashCode();
                hash = hash * 31 + (Serie == null ? 0 : Serie.GetHashCode());
                hash = hash * 31 + Num.GetHashCode();
                hash = hash * 31 + (CodAge == null ? 0 : CodAge.GetHashCode());
                return hash;
            }
        }

    }
}
