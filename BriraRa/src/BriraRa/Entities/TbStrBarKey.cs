/*
 * Supplies a key of a company short and an int code, compared by value on both parts. The
 * attributes mark Az as the company field and Cod as the other key part for the data layer.
 */
using One.Common;
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    /// <summary>
    /// Barcode layout key: company and code.
    /// </summary>
    public class TbStrBarKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az
        {
            get;
            set;
        }

        [KeyProperty]
        public int Cod
        {
            get;
            set;
        }

        public TbStrBarKey()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Any short and int values are accepted; the constructor applies no range checks.
        /// </summary>
        public TbStrBarKey(short az, int cod)
        {
            this.Az = az;
            this.Cod = cod;
        }

        public override bool Equals(object obj)
        {
            TbStrBarKey key = obj as TbStrBarKey;
            if (key == null)
            {
                return false;
            }
            return this.Az == key.Az && this.Cod == key.Cod;
        }

        public override int GetHashCode()
        {
            // "Az-Cod" text keeps the hash consistent with Equals, which compares both values
            // exactly.
            return string.Format("{0}-{1}", Az, Cod).GetHashCode();
        }

        /// <summary>
        /// Empty is a single shared instance with public setters, so assigning Az or Cod through it
        /// changes the key every user of Empty sees, and also changes its hash.
        /// </summary>
        public static readonly TbStrBarKey Empty = new TbStrBarKey();
    }
}
