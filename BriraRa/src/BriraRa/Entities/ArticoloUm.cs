using System;
using System.Collections.Generic;
using System.Linq;
using One.Common.Entities;
using One.Core.Data;
using LorleTec.Core.Math;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
    /// <summary>
    /// Articoli UM entity
    /// </summary>
    [ModelInfo("ArticoliUm")]
    public class ArticoloUm : OneEntity
    {
        /// <summary>
        /// Key field (composite)
        /// </summary>
        [CompositeKeyProperty]
        public ArticoliUmKey Key { get; set; }
      
        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ArticoloUm() : this(new ArticoliUmKey())
        {
        }

        /// <summary>
        /// Costructor with specified key
        /// </summary>
        /// <param name="key">Key of this object</param>
        public ArticoloUm(ArticoliUmKey key)
        {
            this.Key = key;
        }

        #endregion

        #region Static

        /// <summary>
        /// Restituisce le quantità e l'unità di misura di Anagrafica
        /// </summary>
        /// <param name="codAz">Codice Azienda</param>
        /// <param name="codArt">Codice Articolo</param>
        /// <param name="tipoUm">Tipo UM</param>
        /// <param name="qtaMag">Quantità magazzino</param>
        /// <param name="nrDecs">Numero di decimali a cui arrotondare il risultato</param>
        /// <param name="codUmAnag">Codice di unità di misura di Anagrafica</param>
        /// <param name="qtaAnag">Quantità in unità di misura di Anagrafica</param>
        /// <returns>True se l'unita di misura di anagrafica ha una conversione definita nel'article</returns>
        public static bool ConvertToUmAnag(short codAz, string codArt, byte tipoUm, decimal qtaMag, int nrDecs,
            out string codUmAnag, out decimal qtaAnag)
        {
            codUmAnag = "";
            qtaAnag = 0.0M;

            string s = "";
            ArticoliUmRepository r = new ArticoliUmRepository(Application.Current.One);
            // codUmAnag is set by the lookup even when the formula then proves blank and the
            // method returns false, so callers may see a unit code with a zero quantity.
            if (r.GetArticoliUmConvFromTipo(codAz, codArt, tipoUm, out codUmAnag, out s))
            {
                // A blank formula counts as no conversion: qtaAnag stays 0 and nrDecs is never
                // applied on this path.
                if (s.Trim() != "")
                {
                    qtaAnag = ConvertFrom(s, qtaMag);
                    if (nrDecs >= 0) qtaAnag = System.Math.Round(qtaAnag, nrDecs);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a 'Um2' quantity into the corresponding in 'Um1'
        /// </summary>
        /// <param name="codAz">Codice Azienda</param>
        /// <param name="codArt">Codice Articolo</param>
        /// <param name="codUm1">Unità di misura 1</param>
        /// <param name="codUm2">Unità di misura 2</param>
        /// <param name="qtaUm2">Quantità</param>
        /// <param name="fallbackToQtaUm1">Quantity if fail to get conversions</param>
        /// <param name="nrDecs">Decimal to round with</param>
        /// <returns>Quantità corrispondente ad Um1</returns>
        public static decimal ConvertToUm1(short codAz, string codArt, string codUm1, string codUm2,
            decimal qtaUm2, decimal fallbackToQtaUm1, int nrDecs)
        {
            // No unit 1 or a zero quantity yields zero before any lookup, so the fallback value is
            // never returned in those cases.
            if (codUm1 == "" || qtaUm2 == Decimal.Zero) return Decimal.Zero;

            // With no article code, or the same unit on both sides ignoring case, the quantity
            // passes through unconverted and unrounded.
            if (codArt == "" || string.Compare(codUm1, codUm2, true) == 0) return qtaUm2;

            string s = new ArticoliUmRepository(Application.Current.One).GetArticoliUmConv(codAz, codArt, codUm2);

            // A null or empty formula returns the caller's fallback, unrounded; a formula of only
            // spaces goes on to ConvertTo, which returns the quantity unchanged.
            if (string.IsNullOrEmpty(s))
            {
                return fallbackToQtaUm1;
            }

            // The stored formula maps unit 2 to unit 1, so it is evaluated as written.
            decimal x = ConvertTo(s, qtaUm2);

            // A negative nrDecs skips rounding and keeps the full evaluated value.
            if (nrDecs >= 0) x = System.Math.Round(x, nrDecs);

            return x;
        }

        /// <summary>
        /// Converts a specified UM1-based quantity into the corresponding value using the UM2's criteria.
        /// </summary>
        /// <param name="codAz">Codice Azienda</param>
        /// <param name="codArt">Codice Articolo</param>
        /// <param name="codUm2">Code of unit of measure 2</param>
        /// <param name="codUm1">Code of unit of measure 1</param>
        /// <param name="qtaUm1">Quantity in UM1</param>
        /// <param name="fallbackToQtaUm2">Quantity if fail to get conversions</param>
        /// <param name="nrDecs">Decimal to round with</param>
        /// <returns>Quantity into UM2</returns>
        public static decimal ConvertToUm2(short codAz, string codArt, string codUm2, string codUm1,
            decimal qtaUm1, decimal fallbackToQtaUm2, int nrDecs)
        {
            if (codUm1 == "" || qtaUm1 == Decimal.Zero) return Decimal.Zero;

            if (codArt == "" || string.Compare(codUm1, codUm2, true) == 0) return qtaUm1;

            ArticoliUmRepository repo = new ArticoliUmRepository(Application.Current.One);

            string s = repo.GetArticoliUmConv(codAz, codArt, codUm2);

            if (string.IsNullOrEmpty(s))
            {
                return fallbackToQtaUm2;
            }

            // Same formula as ConvertToUm1 but run in reverse through ConvertFrom, which swaps
            // each operator.
            decimal x = ConvertFrom(s, qtaUm1);

            if (nrDecs >= 0) x = System.Math.Round(x, nrDecs);

            return x;
        }

        /// <summary>
        /// Converts a specified Qta (MU) into the corresponding value using the specified string conversion (from UM2 to MU)
        /// </summary>
        /// <param name="conv"></param>
        /// <param name="qta"></param>
        /// <returns></returns>
        static decimal ConvertTo(string conv, decimal qta)
        {
            if (conv.Trim() != "")
            {
                // si convertono le quantità 

                LorleTec.Core.Math.Function function = new LorleTec.Core.Math.Function();
                function.Parse(conv);
                function.Infix2Postfix();

                LorleTec.Core.Math.Symbol sym;

                List<LorleTec.Core.Math.Symbol> list = function.Variables;
                for(int i = 0; i < list.Count; i++)
                {
                    sym = list[i];
                    // Only variables named QTA, ignoring case, receive the quantity; any other
                    // variable in the formula keeps whatever value the parser gave it.
                    if (string.Compare(sym.m_name, "QTA", true) == 0)
                    {
                        sym.m_value = (double)qta;
                        // The list item is written back because the symbol may be a value type,
                        // whose changes would otherwise be lost.
                        list[i] = sym;
                    }
                }
                function.Variables = list;

                function.EvaluatePostfix();
                // Evaluation runs in double and converts back to decimal, so the result can carry
                // binary rounding noise in the last digits.
                return (decimal)function.ResultAsDouble;
            }
            return qta;
        }

        /// <summary>
        /// Converts a specified Qta (UM) into the corresponding value using the specified string conversion (from MU to UM)
        /// </summary>
        /// <param name="conv"></param>
        /// <param name="qta"></param>
        /// <returns></returns>
        static decimal ConvertFrom(string conv, decimal qta)
        {
            if (conv.Trim() != "")
            {
                // le conversioni stanno sull'article per convertire da um1 a um2 (i.e. kg in lt)
                // "*": x, "/": :
                char[,] wrongOps = { { '/', '*' }, { '*', '/' }, { '+', '-' }, { '-', '+' } };

                // Every '*' becomes '/', '/' becomes '*', '+' becomes '-' and '-' becomes '+',
                // character by character: "QTA*2.5" becomes "QTA/2.5". Constants and operator
                // order stay as written.
                string s = conv;
                conv = "";
                foreach (char c in s)
                {
                    char op = c;
                    for (int i = 0; i < 4; i++)
                        if (c == wrongOps[i, 0])
                            {
                                // The break stops after the first match so a swapped character is
                                // not swapped back by a later pair.
                                op = wrongOps[i, 1];
                                break;
                            }

                    conv += op.ToString();
                }


                // si convertono le quantità 
                // si percorre la stringa per convertire le operazioni contrarie al risultato voluto
                return ConvertTo(conv, qta);
            }
            return qta;
        }


        #endregion

        #region Others

        /// <summary>
        /// Serializes the current value into a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Key.CodUm;
        }

        #endregion
    }
}
