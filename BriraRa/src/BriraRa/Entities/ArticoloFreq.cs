using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// Frequency of use of an Article symbol
    /// </summary>
    [ModelInfo("ArticoliFreq")]
    public class ArticoloFreq : OneEntity
    {
        /// <summary>
        /// Costructor vuoto (parametri empty)
        /// </summary>
        public ArticoloFreq() : this(new ArticoloFreqKey()) { }

        /// <summary>
        /// Costructor col parametro chiave specificato
        /// </summary>
        /// <param name="key"></param>
        public ArticoloFreq(ArticoloFreqKey key)
        {
            // The key is assigned as given; the parameterless constructor supplies a key with zero
            // and empty-string fields, which is also what Empty holds.
            Key = key;
        }

        /// <summary>
        /// Chiave primaria
        /// </summary>
        [CompositeKeyProperty]
        public ArticoloFreqKey Key { get; protected set; }

        /// <summary>
        /// Quantità
        /// </summary>
        [DataProperty()]
        public decimal Qta { get; set; }

        /// <summary>
        /// Quantità totale venduta (includendo ultima quantità ma non può essere &lt; ultima quantità)
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public decimal TotQtaVen { get; set; }

        /// <summary>
        /// Tipo documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public string UltDocTipo { get; set; }

        /// <summary>
        /// Anno documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public short UltDocAnno { get; set; }

        /// <summary>
        /// Serie documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public string UltDocSerie { get; set; }

        /// <summary>
        /// Numero documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public int UltDocNr { get; set; }

        /// <summary>
        /// Numero riga documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public int UltDocRiga { get; set; }

        /// <summary>
        /// Data documento ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public DateTime UltDocData { get; set; }

        /// <summary>
        /// Quantità di magazzino ultimo acquisto
        /// </summary>
        [DataProperty(FromSchemaVersion = 16)]
        public decimal UltDocQtaMag { get; set; }

        /// <summary>
        /// Prezzo ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocPrz { get; set; }

        /// <summary>
        /// Sconto1 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco1 { get; set; }

        /// <summary>
        /// Sconto2 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco2 { get; set; }

        /// <summary>
        /// Sconto3 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco3 { get; set; }

        /// <summary>
        /// Sconto4 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco4 { get; set; }

        /// <summary>
        /// Sconto5 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco5 { get; set; }

        /// <summary>
        /// Sconto6 ultimo documento
        /// </summary>
        [DataProperty(FromSchemaVersion = 17)]
        public decimal UltDocSco6 { get; set; }

        /// <summary>
        /// Restituisce il prezzo netto ultimo documento
        /// </summary>
        public decimal UltDocPrzNetto
        {
            // Derived on every read from the stored price and six discount fields, so it always
            // reflects the current values and is never persisted itself.
            get
            {
                // Each discount applies to the price already reduced by the previous ones, so
                // discounts compound rather than add: price 100 with Sco1 = 10 and Sco2 = 5 gives
                // 90, then 85.5, not 85.
                decimal value = UltDocPrz;

                // si calcolano gli sconti a cascata
                decimal x1 = value - ((value * UltDocSco1) / 100);
                // Each step keeps full decimal precision; only the final value is rounded, so
                // intermediate results never lose cents before the next discount applies.
                decimal x2 = x1 - ((x1 * UltDocSco2) / 100);
                decimal x3 = x2 - ((x2 * UltDocSco3) / 100);
                decimal x4 = x3 - ((x3 * UltDocSco4) / 100);
                decimal x5 = x4 - ((x4 * UltDocSco5) / 100);

                // Rounded to 2 decimals with System.Math.Round's default banker's rounding, so a
                // midpoint such as 12.345 becomes 12.34, not 12.35.
                return System.Math.Round(x5 - ((x5 * UltDocSco6) / 100), 2);
            }
        }

        /// <summary>
        /// Empty Instance
        /// </summary>
        public static readonly ArticoloFreq Empty = new ArticoloFreq();

    }

}
