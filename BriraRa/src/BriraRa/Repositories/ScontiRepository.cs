using System;
using System.Data.Common;
using System.Linq;
using One.Repositories;
using BriraRa.Data;
using BriraRa.Entities;
using BriraRa.Constants;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    /// <summary>
    /// DAO di accesso ai dati degli sconti cliente in base all'ordinamento della lista a display sul dispositivo
    /// </summary>
    public class ScontiRepository : OneRepository<Sconto, ScontoKey>
    {
        /// <summary>
        /// Default rule order used when no sequence is given: codes one to six, each selecting one
        /// lookup in the private GetSco switch. Codes seven to nine are reachable only through an
        /// explicit sequence.
        /// </summary>
        private static string[] sconti;
        static ScontiRepository()
        {
            // Codes are compared as exact strings in the switch, so they must have no spaces; " 2"
            // would match no case and be ignored.
            sconti = "1,2,3,4,5,6".Split(',');
        }
        public ScontiRepository(OneStorage storage) : base(storage)
        {
        }

        #region Metodi di ricerca sconti
        /// <summary>
        /// Overload that always uses the default order of rules one to six.
        /// </summary>
        public void GetSco(string cod, string codart, string anatipo, int anacod, string codclsana, string codclsart, DateTime dataval, decimal qta, string codGMerc, string codSGMerc, out decimal sco1, out decimal sco2, out decimal sco3, out decimal sco4, out decimal sco5, out decimal sco6)
        {
            GetSco(sconti, cod, codart, anatipo, anacod, codclsana, codclsart, dataval, qta, codGMerc, codSGMerc, out sco1, out sco2, out sco3, out sco4, out sco5, out sco6);
        }

        /// <summary>
        /// Ottiene lo sconto da applicare al documento base sulla base della tipologia di anagrafica e dell'articolo inseriti nel documento
        /// </summary>
        /// <param name="seq_sconti">Sequenza degli sconti separata da virgole</param>
        /// <param name="cod">Codice documento/articolo/articolo di default</param>
        /// <param name="codart">Codice articolo</param>
        /// <param name="anatipo">Tipo anagrafica</param>
        /// <param name="anacod">Chiave dell'anagrafica</param>
        /// <param name="codclsana">Classificazione dell'anagrafica</param>
        /// <param name="codclsart">Classificazione dell'articolo</param>
        /// <param name="dataval">Data di validità dello sconto</param>
        /// <param name="qta">Quantità monetaria/di pezzi</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        public void GetSco(string seq_sconti, string cod, string codart, string anatipo, int anacod, string codclsana, string codclsart, DateTime dataval, decimal qta, string codGMerc, string codSGMerc, out decimal sco1, out decimal sco2, out decimal sco3, out decimal sco4, out decimal sco5, out decimal sco6)
        {
            // A null or empty sequence falls back to the default order; any other text is split on
            // commas as is, without trimming.
            string[] str_sconti;
            if (seq_sconti == null || seq_sconti == "")
            {
                str_sconti = sconti;
            }
            else
            {
                str_sconti = seq_sconti.Split(',');
            }
            GetSco(str_sconti, cod, codart, anatipo, anacod, codclsana, codclsart, dataval, qta, codGMerc, codSGMerc, out sco1, out sco2, out sco3, out sco4, out sco5, out sco6);
        }
        /// <summary>
        /// Applies every rule in the sequence, starting from the last, against the same six
        /// accumulators. In "Totale" mode each later match overwrites the earlier one, so the first
        /// code in the sequence wins. For example, with "1,5" the item rule runs first and the
        /// customer-item rule runs last, so its values are the ones kept.
        /// </summary>
        private void GetSco(string[] seq_sconti, string cod, string codart, string anatipo, int anacod, string codclsana, string codclsart, DateTime dataval, decimal qta, string codGMerc, string codSGMerc, out decimal sco1, out decimal sco2, out decimal sco3, out decimal sco4, out decimal sco5, out decimal sco6)
        {
            try
            {
                // The outputs start at zero so that additive mode sums from a clean base, and so
                // that a zero quantity or a sequence where no rule matches gives no discount.
                sco1 = 0;
                sco2 = 0;
                sco3 = 0;
                sco4 = 0;
                sco5 = 0;
                sco6 = 0;
                // A zero quantity skips every lookup and leaves all six discounts at zero.
                if (qta != 0)
                {
                    // Reverse runs from the last code to the first; see the ordering note above.
                    foreach (string sconto in seq_sconti.Reverse())
                    {
                        // Unknown codes, including empty entries from input such as "1,,2", match
                        // no case and are skipped without error.
                        switch (sconto)
                        {
                            case "1":
                                GetScoCliArt(codart, anatipo, anacod, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "2":
                                GetScoArtClsAna(codart, codclsana, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "3":
                                GetScoAnaClsArt(anatipo, anacod, codclsart, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "4":
                                GetScoClsArtClsAna(codclsart, codclsana, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "5":
                                GetScoArt(codart, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "6":
                                GetScoAna(anatipo, anacod, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "7":
                                // Group rule with an empty document key; code 8 runs the same
                                // lookup with the given cod.
                                GetScoGrMerc("", codGMerc, codSGMerc, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "8":
                                GetScoGrMerc(cod, codGMerc, codSGMerc, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                            case "9":
                                // Resolves to the two-string GetScoArt overload, which needs both
                                // cod and codart.
                                GetScoArt(cod, codart, dataval, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace to this method.
                throw e;
            }

        }

        /// <summary>
        /// Calcola lo sconto in base alla tipologia di anagrafica, alla classificazione dell'anagrafica e dell'articolo.
        /// Si utilizzerà la chiave dell'anagrafica se la tipologia è maggiore di 0 e la sua classificazione se è vuota.
        /// Inoltre si utilizzerà la classificazione dell'articolo se diversa da vuoto
        /// </summary>
        /// <param name="cod">Codice chiave documento</param>
        /// <param name="codart">Codice articolo o collegati</param>
        /// <param name="anatipo">Tipologia anagrafica</param>
        /// <param name="anacod">Codice chiave anagrafica</param>
        /// <param name="codclsana">Codice classificazione anagrafica</param>
        /// <param name="codclsart">Codice classificazione articolo</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        private bool GetSco(string codart, string anatipo, int anacod, string cod, string codclsana, string codclsart, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Single parameterised lookup shared by all the rule-specific methods. Each caller
            // passes string.Empty or 0 for the keys its rule does not use.
            try
            {
                // The command object comes from a shared cache and is reused between calls, so the
                // parameters from the previous call are overwritten here. Calls that run at the
                // same time would interfere with each other.
                DbCommand command = CommandCache.CommandSconti;
                command.Parameters["@p1"].Value = Application.Current.CurrentProfile.CodAz;
                command.Parameters["@p2"].Value = codart;
                command.Parameters["@p3"].Value = anatipo;
                command.Parameters["@p4"].Value = anacod;
                command.Parameters["@p5"].Value = cod;
                command.Parameters["@p6"].Value = codclsana;
                command.Parameters["@p7"].Value = codclsart;
                // The date is bound twice and the time part is removed; the two placeholders
                // presumably bound a validity range in the cached query.
                command.Parameters["@p8"].Value = data.Date;
                command.Parameters["@p9"].Value = data.Date;
                command.Parameters["@p10"].Value = qta;
                bool trovato = false;
                // Every returned row goes through AssignSconti in reader order. In "Totale" mode
                // the last row wins; in additive mode the values of all rows are added together.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        trovato = true;
                        AssignSconti(reader.ToDecimal("Sco1"), reader.ToDecimal("Sco2"), reader.ToDecimal("Sco3"), reader.ToDecimal("Sco4"), reader.ToDecimal("Sco5"), reader.ToDecimal("Sco6"), ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                    }
                }
                // True if at least one row matched, even when all its discounts are zero.
                return trovato;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Calcola lo sconto su GRUPPO/SOTTOGRUPPO MERCEOLOGICO 
        /// </summary>
        /// <param name="cod">Codice chiave documento</param>
        /// <param name="codGMerc">Codice gruppo merceologico</param>
        /// <param name="codSGMerc">Codice sottogruppo merceologico</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoGrMerc(string cod, string codGMerc, string codSGMerc, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            try
            {
                // Uses its own cached command, with the same reuse rules as CommandSconti.
                DbCommand command = CommandCache.CommandScontiGrp;
                command.Parameters["@p1"].Value = Application.Current.CurrentProfile.CodAz;
                command.Parameters["@p2"].Value = cod;
                command.Parameters["@p3"].Value = data.Date;
                command.Parameters["@p4"].Value = data.Date;
                // Group and subgroup codes are each bound to two placeholders. An empty group code
                // with an empty cod is what rule 7 passes.
                command.Parameters["@p5"].Value = codGMerc;
                command.Parameters["@p6"].Value = codGMerc;
                command.Parameters["@p7"].Value = codSGMerc;
                command.Parameters["@p8"].Value = codSGMerc;
                command.Parameters["@p9"].Value = qta;
                bool trovato = false;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        trovato = true;
                        AssignSconti(reader.ToDecimal("Sco1"), reader.ToDecimal("Sco2"), reader.ToDecimal("Sco3"), reader.ToDecimal("Sco4"), reader.ToDecimal("Sco5"), reader.ToDecimal("Sco6"), ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
                    }
                }
                return trovato;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Merges one row into the accumulators. Each of the six slots follows its own option:
        /// "Totale" replaces the current value, anything else adds to it. For example, with slot 1
        /// additive and values 10 then 5, sco1 becomes 15; in "Totale" mode it becomes 5.
        /// </summary>
        private static void AssignSconti(decimal scoDr1, decimal scoDr2, decimal scoDr3, decimal scoDr4, decimal scoDr5, decimal scoDr6, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // The options are read on every call, so a change to the settings affects the next
            // lookup.
            if (Application.Current.Options.GesSconto1 == GestioneSconti.Totale)
                sco1 = scoDr1;
            else
                sco1 = sco1 + scoDr1;
            if (Application.Current.Options.GesSconto2 == GestioneSconti.Totale)
                sco2 = scoDr2;
            else
                sco2 = sco2 + scoDr2;
            if (Application.Current.Options.GesSconto3 == GestioneSconti.Totale)
                sco3 = scoDr3;
            else
                sco3 = sco3 + scoDr3;
            if (Application.Current.Options.GesSconto4 == GestioneSconti.Totale)
                sco4 = scoDr4;
            else
                sco4 = sco4 + scoDr4;
            if (Application.Current.Options.GesSconto5 == GestioneSconti.Totale)
                sco5 = scoDr5;
            else
                sco5 = sco5 + scoDr5;
            if (Application.Current.Options.GesSconto6 == GestioneSconti.Totale)
                sco6 = scoDr6;
            else
                sco6 = sco6 + scoDr6;
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite del cliente 
        /// </summary>
        /// <param name="codart">Codice articolo</param>
        /// <param name="anatipo">Tipologia anagrafica</param>
        /// <param name="anacod">Codice chiave anagrafica</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoCliArt(string codart, string anatipo, int anacod, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // A zero anagraphic key or an empty item code means this rule does not apply; the
            // accumulators are left untouched and false is returned.
            if (anacod == 0 ||
                string.IsNullOrEmpty(codart))
                return false;
            return GetSco(codart, anatipo, anacod, string.Empty, string.Empty, string.Empty, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite dell'articolo in base alla classificazione del cliente
        /// </summary>
        /// <param name="codart">Codice articolo</param>
        /// <param name="codclsana">Codice classificazione anagrafica</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoArtClsAna(string codart, string codclsana, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Needs both the item code and the customer classification, otherwise the rule is
            // skipped.
            if (string.IsNullOrEmpty(codclsana) ||
                string.IsNullOrEmpty(codart))
                return false;
            return GetSco(codart, string.Empty, 0, string.Empty, codclsana, string.Empty, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite su clienti e articoli
        /// </summary>
        /// <param name="anatipo">Tipologia anagrafica</param>
        /// <param name="anacod">Codice chiave anagrafica</param>
        /// <param name="codclsart">Codice classificazione articolo</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoAnaClsArt(string anatipo, int anacod, string codclsart, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Needs a non-zero anagraphic key and an item classification.
            if (anacod == 0 ||
                string.IsNullOrEmpty(codclsart))
                return false;
            return GetSco(string.Empty, anatipo, anacod, string.Empty, string.Empty, codclsart, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite dei articoli in base alla classificazione del cliente e degli articoli
        /// </summary>
        /// <param name="codclsart">Codice classificazione articolo</param>
        /// <param name="codclsana">Codice classificazione anagrafica</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoClsArtClsAna(string codclsart, string codclsana, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Needs both classifications; the anagraphic key is passed as 0.
            if (string.IsNullOrEmpty(codclsart) ||
                string.IsNullOrEmpty(codclsana))
                return false;
            return GetSco(string.Empty, string.Empty, 0, string.Empty, codclsana, codclsart, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite dell'articolo
        /// </summary>
        /// <param name="codart">Codice articolo</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoArt(string codart, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Item-only rule; every other key is passed empty.
            if (string.IsNullOrEmpty(codart))
                return false;
            return GetSco(codart, string.Empty, 0, string.Empty, string.Empty, string.Empty, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite dei articoli in base a quello del documento
        /// </summary>
        /// <param name="cod">Codice chiave documento/articolo/articolo di default</param>
        /// <param name="codart">Codice articolo</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoArt(string cod, string codart, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Both cod and codart are required; cod goes into the document-key parameter.
            if (string.IsNullOrEmpty(cod) ||
                string.IsNullOrEmpty(codart))
                return false;
            return GetSco(codart, string.Empty, 0, cod, string.Empty, string.Empty, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }

        /// <summary>
        /// Calcola lo sconto in base alle vendite del cliente
        /// </summary>
        /// <param name="anatipo">Tipologia anagrafica</param>
        /// <param name="anacod">Codice chiave anagrafica</param>
        /// <param name="data">Data del documento</param>
        /// <param name="qta">Quantità del documento</param>
        /// <param name="sco1">Sconto 1</param>
        /// <param name="sco2">Sconto 2</param>
        /// <param name="sco3">Sconto 3</param>
        /// <param name="sco4">Sconto 4</param>
        /// <param name="sco5">Sconto 5</param>
        /// <param name="sco6">Sconto 6</param>
        /// <returns>True se ha trovato sconti validi per i parametri di ingresso</returns>
        public bool GetScoAna(string anatipo, int anacod, DateTime data, decimal qta, ref decimal sco1, ref decimal sco2, ref decimal sco3, ref decimal sco4, ref decimal sco5, ref decimal sco6)
        {
            // Only anacod is checked; anatipo is passed through even when it is empty.
            if (anacod == 0)
                return false;
            return GetSco(string.Empty, anatipo, anacod, string.Empty, string.Empty, string.Empty, data, qta, ref sco1, ref sco2, ref sco3, ref sco4, ref sco5, ref sco6);
        }
        #endregion
    }
}
