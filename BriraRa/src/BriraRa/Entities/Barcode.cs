/*
 * Maps a barcode record, keyed by company and code, to an article code and a pack quantity, and
 * orders barcodes by code.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    [ModelInfo("Barcode")]
    public class Barcode : OneEntity, IComparable<Barcode>
    {
        public Barcode()
            : this(new BarcodeKey())
        {
        }

        /// <summary>
        /// The key argument is stored in Key.
        /// </summary>
        public Barcode(BarcodeKey key)
        {
            Key = key;
        }

        /// <summary>
        /// Implementa l'interfaccia IComparable
        /// </summary>
        public int CompareTo(Barcode other)
        {
            // A null other sorts before this barcode; otherwise only Key.Cod is compared, ignoring
            // case, so Az plays no part in the order.
            if (other == null)
            {
                return 1;
            }
            return String.Compare(Key.Cod, other.Key.Cod, true);
        }

        [CompositeKeyProperty]
        public BarcodeKey Key { get; protected set; }

        [DataProperty]
        public string CodArt { get; set; }

        [DataProperty]
        public decimal QtaConf { get; set; }
    }

    public class BarcodeKey : CompositeKeyAzCodAsString
    {
        /// <summary>
        /// The default key is company 0 with an empty code.
        /// </summary>
        public BarcodeKey()
            : this(0, "")
        {
        }

        public BarcodeKey(short az, string cod)
            : base(az, cod)
        {
        }
    }
}
