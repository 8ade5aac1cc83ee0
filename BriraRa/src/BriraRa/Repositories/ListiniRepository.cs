/*
 * Looks up article price lists and builds a priced Listino for a sale line. GetAllValid,
 * GetAllValidNetti and HasListiniNetti query Listini directly for rows valid today that match the
 * article and either the given customer or a generic one. Get runs the price search in GetPrz,
 * which tries strategies in the order held in the static listini array and returns the code of the
 * first one that finds a price. That code, the net flag and the promo code then decide whether
 * ScontiRepository.GetSco is asked for up to six discounts. The GetPrz* helpers fill parameters of
 * shared cached commands from Data.CommandCache and read the first row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using One.Repositories;
using BriraRa.Constants;
using BriraRa.Data;
using BriraRa.Entities;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class ListiniRepository : OneRepository<Listino, ListinoKey>
    {
        /// <summary>
        /// Ordered strategy codes walked by GetPrz. The first strategy whose lookup finds a price
        /// wins, so the order here is the search priority. Because the array is static, every
        /// instance shares it.
        /// </summary>
        static string[] listini;

        private const string GetAllValidSqlCommandText = @"SELECT*
                  FROM      Listini
                  WHERE     Listini.Az = @p0
                            AND Listini.CodArt = @p1
                            AND(Listini.AnaTipo = @p2 OR Listini.AnaTipo = '' OR Listini.AnaTipo IS NULL)
                            AND(Listini.AnaCod = @p3 OR Listini.AnaCod = 0 OR Listini.AnaCod IS NULL)
                            AND DaData <= @p4 AND AData >= @p5";

        static ListiniRepository()
        {
            // Only "1" and "2" are listed, so GetPrz tries GetPrzArtAna and then GetPrzArtUm, in
            // that order.
            listini = "1,2".Split(',');
        }

        public ListiniRepository(OneStorage storage) : base(storage)
        {
        }

        public IEnumerable<Listino> GetAllValid(ArticoloKey articoloKey)
        {
            return GetAllValid(articoloKey, null);
        }

        /// <summary>
        /// AnaTipo and AnaCod each match the customer's value or a blank, zero or null one, so
        /// generic lists are always included. With a null anagKey, "" and 0 are passed and only
        /// generic rows match. Sorting AnaCod descending puts a positive customer code ahead of the
        /// generic 0.
        /// </summary>
        public IEnumerable<Listino> GetAllValid(ArticoloKey articoloKey, AnagKey anagKey)
        {
            // Only the date part is kept, and it is bound to both @p4 and @p5. A row is therefore
            // valid when DaData <= today <= AData, with both ends inclusive.
            var today = DateTime.Now.Date;
            var command = storage.CreateCommand(@"SELECT*
                  FROM      Listini
                  WHERE     Listini.Az = @p0
                            AND Listini.CodArt = @p1
                            AND(Listini.AnaTipo = @p2 OR Listini.AnaTipo = '' OR Listini.AnaTipo IS NULL)
                            AND(Listini.AnaCod = @p3 OR Listini.AnaCod = 0 OR Listini.AnaCod IS NULL)
                            AND DaData <= @p4 AND AData >= @p5 ORDER BY   Listini.AnaCod DESC, Listini.Cod, Listini.CodPromo, Listini.AData, Listini.AQta",
                                                             articoloKey.Az,
                                                             articoloKey.Cod,
                                                             anagKey == null ? "" : anagKey.Tipo,
                                                             anagKey == null ? 0 : anagKey.Cod,
                                                             today,
                                                             today);

            return GetAll(command);
        }

        /// <summary>
        /// Uses the same filter and order as GetAllValid plus Netto = 1, so only net-price rows
        /// come back. A null anagKey again limits the result to generic rows.
        /// </summary>
        public IEnumerable<Listino> GetAllValidNetti(ArticoloKey articoloKey, AnagKey anagKey = null)
        {
            var today = DateTime.Now.Date;
            var command = storage.CreateCommand(@"SELECT*
                  FROM      Listini
                  WHERE     Listini.Az = @p0
                            AND Listini.CodArt = @p1
                            AND(Listini.AnaTipo = @p2 OR Listini.AnaTipo = '' OR Listini.AnaTipo IS NULL)
                            AND(Listini.AnaCod = @p3 OR Listini.AnaCod = 0 OR Listini.AnaCod IS NULL)
                            AND DaData <= @p4 AND AData >= @p5 AND Netto = 1 ORDER BY   Listini.AnaCod DESC, Listini.Cod, Listini.CodPromo, Listini.AData, Listini.AQta",
                                                             articoloKey.Az,
                                                             articoloKey.Cod,
                                                             anagKey == null ? "" : anagKey.Tipo,
                                                             anagKey == null ? 0 : anagKey.Cod,
                                                             today,
                                                             today);

            return GetAll(command);
        }

        /// <summary>
        /// Tells whether GetAllValidNetti would return anything, without loading rows. It uses the
        /// same filter, no ORDER BY, and at most one row.
        /// </summary>
        public bool HasListiniNetti(ArticoloKey articoloKey, AnagKey anagKey = null)
        {
            var today = DateTime.Now.Date;
            var sql = @"SELECT*
                  FROM      Listini
                  WHERE     Listini.Az = @p0
                            AND Listini.CodArt = @p1
                            AND(Listini.AnaTipo = @p2 OR Listini.AnaTipo = '' OR Listini.AnaTipo IS NULL)
                            AND(Listini.AnaCod = @p3 OR Listini.AnaCod = 0 OR Listini.AnaCod IS NULL)
                            AND DaData <= @p4 AND AData >= @p5 AND Netto = 1";
            // Asks the data provider to limit the query to one row. Only existence matters here,
            // so a single row is enough.
            sql = storage.DataProvider.AddClauseLimit(1, sql);

            using (var command = storage.CreateCommand(sql, articoloKey.Az,
                                                             articoloKey.Cod,
                                                             anagKey == null ? "" : anagKey.Tipo,
                                                             anagKey == null ? 0 : anagKey.Cod,
                                                             today,
                                                             today))
            {
                using (var reader = command.ExecuteReader())
                {
                    // Read returns true when at least one row exists. The reader and the command
                    // are disposed before the value is returned.
                    return reader.Read();
                }
            }
        }
         
        /// <summary>
        /// Builds a new Listino for one sale line. GetPrz finds the price first. Discounts are then
        /// fetched only when getSconti is true, tipoOmag is 0 or ScontoMerceNC, the price is not
        /// net, and there is either no promo code or Options.PrezzoPromoNetto is off.
        /// </summary>
        public Listino Get(string codLis, string codUmPrz, Anag anag, Articolo articolo, DateTime data, decimal qta, TipiOmag tipoOmag, bool getSconti = true)
        {
            Listino listino = new Listino();
           
            // prz starts at 0 and is passed by ref, so it stays 0 when no strategy matches. netto
            // and codPromo are reset inside GetPrz.
            decimal prz = 0; bool netto = false; string codPromo = "";
            decimal sco1 = 0; decimal sco2 = 0; decimal sco3 = 0; decimal sco4 = 0; decimal sco5 = 0; decimal sco6 = 0;

            // A null anag becomes AnaTipo "", AnaCod 0 and CodClsSco "", so the lookups run
            // without a customer.
            string przStrategy = GetPrz(codLis, articolo.Key.Cod, codUmPrz, anag?.Key?.Tipo ?? "", anag?.Key?.Cod ?? 0,
                                            data, qta, articolo.CodGMerc, articolo.CodSGMerc, anag?.CodClsSco ?? "", articolo.CodClsSco, ref prz, out netto, out codPromo);

            // GetPrz returns the code of the strategy that found the price, or "" when none did;
            // Exists tests exactly that.
            listino.Exists = !string.IsNullOrEmpty(przStrategy);
            listino.Prz = prz;
            listino.Netto = netto;
            listino.CodPromo = codPromo;
          
            if (getSconti && (tipoOmag == 0 || tipoOmag == TipiOmag.ScontoMerceNC))
            {
                if (!netto)
                {
                   
                    if (string.IsNullOrEmpty(codPromo) || !Application.Current.Options.PrezzoPromoNetto)
                    {
                        string vincoloSconto;
                        switch (Application.Current.Options.VincolaSconti)
                        {
                            // Example: with VincolaSconti "1", strategy "1" gives vincoloSconto
                            // "1", "2" gives "", and "9" is treated as "2" and gives "2". With
                            // VincolaSconti "2" the strategy code passes through unchanged, and
                            // any other option gives "" for no constraint.
                            case "1":      // Codice Listino
                                if (przStrategy == "9")  // su 9 funziona come 2
                                    vincoloSconto = "2";
                                else if (przStrategy != "2")
                                    vincoloSconto = przStrategy;
                                else
                                    vincoloSconto = "";
                                break;
                            case "2":     // Tipo Ricerca
                                vincoloSconto = przStrategy;
                                break;
                            default:
                                vincoloSconto = "";   // nessun vincolo
                                break;
                        }
                        
                        // A ScontiRepository is created on the same storage. GetSco fills the six
                        // discount out values that are copied into the Listino below.
                        ScontiRepository scontiRepo = new ScontiRepository((OneStorage)storage);  
                        scontiRepo.GetSco(vincoloSconto, codLis, articolo.Key.Cod, anag.Key.Tipo, anag.Key.Cod, anag.CodClsSco,
                                            articolo.CodClsSco, data, qta, articolo.CodGMerc, articolo.CodSGMerc, out sco1, out sco2, out sco3, out sco4, out sco5, out sco6);
                    }
                }
            }

            // For a net price the discount fields are never assigned, so the Listino keeps
            // whatever the constructor gave them. When discounts were skipped for any other
            // reason, the zeros initialised above are copied.
            if (!netto)
            {
                listino.Sco1 = sco1;
                listino.Sco2 = sco2;
                listino.Sco3 = sco3;
                listino.Sco4 = sco4;
                listino.Sco5 = sco5;
                listino.Sco6 = sco6;
            }

            return listino;
        }

        /// <summary>
        /// Walks the strategy codes in listini and returns the first code whose lookup fills prz,
        /// or "" when nothing matches. netto and codPromo start as false and "". Strategies 7 and 8
        /// leave them that way, because GetPrzGrMerc only sets the price.
        /// </summary>
        public string GetPrz(string cod, string codart, string codUm, string anatipo, int anacod, DateTime dataval, decimal qta, string codGMerc, string codSGMerc, string codClsAna, string codClsArt, ref decimal prz, out bool netto, out string codPromo)
        {
            netto = false; codPromo = "";
            try
            {
                // With qta 0 no lookup runs: the result is "" and prz keeps the caller's value.
                if (qta != 0)
                {
                    foreach (string listino in listini)
                    {
                        switch (listino)
                        {
                            case "1":
                                if (GetPrzArtAna(codart, codUm, anatipo, anacod, dataval, qta, ref prz, out netto, out codPromo))
                                    return listino;
                                break;
                            case "2":
                                if (GetPrzArtUm(cod, codart, dataval, qta, codUm, ref prz, out netto, out codPromo))
                                    return listino;
                                break;
                            case "3":
                                if (GetPrzCodAnaClsArt(anatipo, anacod, dataval, qta, codClsArt, ref prz, out netto, out codPromo))
                                    return listino;
                                break;
                            case "4":
                                if (GetPrzClsAnaClsArt(dataval, qta, codClsAna, codClsArt, ref prz, out netto, out codPromo))
                                    return listino;
                                break; 
                            case "7":
                                // Strategy "7" calls GetPrzGrMerc with a blank list code and "8"
                                // calls it with cod. Both match on codGMerc and codSGMerc.
                                if (GetPrzGrMerc("", codGMerc, codSGMerc, dataval, qta, ref prz))
                                    return listino;
                                break;
                            case "8":
                                if (GetPrzGrMerc(cod, codGMerc, codSGMerc, dataval, qta, ref prz))
                                    return listino;
                                break;
                            case "5":
                                if (GetPrzClsAnaClsArt(dataval, qta, codClsAna, codClsArt, ref prz, out netto, out codPromo))
                                    return listino;
                                break;
                            case "6":
                                if (GetPrzClsAnaCodArt(codart, dataval, qta, codClsAna, ref prz, out netto, out codPromo))
                                    return listino;
                                break;
                                
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                throw;
            }
            return "";
        }
        /// <summary>
        /// Shared lookup behind the GetPrz* wrappers; each wrapper passes blanks or 0 for the
        /// arguments it does not take. The first row gives the price, net flag and promo code. When
        /// no row comes back it returns false and leaves prz untouched.
        /// </summary>
        private bool GetPrz(string cod, string codart, string anatipo, int anacod, DateTime data, decimal qta, string codClsAna, string codClsArt, string codUm, ref decimal prz, out bool netto, out string codPromo)
        {
            netto = false; codPromo = "";

            try
            {
               
                // CommandListini is a cached command reused by every call, so all parameters are
                // overwritten each time. The company always comes from the current profile, not
                // from any argument.
                DbCommand command = Data.CommandCache.CommandListini;
                command.Parameters["@Az"].Value = Application.Current.CurrentProfile.CodAz;
                command.Parameters["@Cod"].Value = cod;
                command.Parameters["@CodArt"].Value = codart;
                command.Parameters["@AnaTipo"].Value = anatipo;
                command.Parameters["@AnaCod"].Value = anacod;
                // Only the date part is bound, so any time of day in data is dropped.
                command.Parameters["@Data"].Value = data.Date;
                command.Parameters["@Qta"].Value = qta;
                command.Parameters["@CodClsAna"].Value = codClsAna;
                command.Parameters["@CodClsArt"].Value = codClsArt;
                // A null unit is sent as DBNull, while an empty string is sent as an empty string.
                // The empty string is what GetPrzArt and the class-based wrappers pass.
                if (codUm == null)
                    command.Parameters["@CodUm"].Value = DBNull.Value; 
                else
                    command.Parameters["@CodUm"].Value = codUm; 

                using (var reader = command.ExecuteReader())
                {

                    // Only the first row is read, and which row comes first depends on the cached
                    // command's SQL.
                    if (reader.Read())
                    {
                        prz = Conversions.ToDecimal(reader, "Prz");
                        netto = Conversions.ToBool(reader, "Netto");
                        codPromo = Conversions.ToString(reader, "CodPromo");
                        return true;
                    }
                    return false;
                }
               
            }
            catch (Exception ex)
            {   
                throw;
            }
        }
        /// <summary>
        /// Price lookup by group codes for strategies 7 and 8, using the cached CommandListiniGrp.
        /// It sets only prz, and returns false with prz unchanged when no row comes back.
        /// </summary>
        public bool GetPrzGrMerc(string cod, string codGMerc, string codSGMerc, DateTime data, decimal qta, ref decimal prz)
        {
            
            try
            {
               
                DbCommand command = Data.CommandCache.CommandListiniGrp;
                command.Parameters["@p1"].Value = Application.Current.CurrentProfile.CodAz;
                command.Parameters["@p2"].Value = cod;
                // The date, group and subgroup values are each bound to two positional parameters,
                // so the cached command expects each of them twice.
                command.Parameters["@p3"].Value = data.Date;
                command.Parameters["@p4"].Value = data.Date;
                command.Parameters["@p5"].Value = codGMerc;
                command.Parameters["@p6"].Value = codGMerc;
                command.Parameters["@p7"].Value = codSGMerc;
                command.Parameters["@p8"].Value = codSGMerc;
                command.Parameters["@p9"].Value = qta; 
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        prz = Conversions.ToDecimal(reader, "prz");
                        return true;
                    }
                }
               
            }
            catch (Exception ex)
            {
                throw;
            }
            return false;
        }
        /// <summary>
        /// Looks up by article, unit and customer, with list code and classes blank.
        /// </summary>
        public bool GetPrzArtAna(string codart, string codUm, string anatipo, int anacod, DateTime data, decimal qta, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(string.Empty, codart, anatipo, anacod, data, qta, "", "", codUm, ref prz, out netto, out codPromo);
        }
        /// <summary>
        /// Looks up by list code, article and unit, with no customer (AnaTipo "" and AnaCod 0).
        /// </summary>
        public bool GetPrzArtUm(string cod, string codart, DateTime data, decimal qta, string codUm, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(cod, codart, string.Empty, 0, data, qta, "", "", codUm, ref prz, out netto, out codPromo);
        }
        /// <summary>
        /// Works like GetPrzArtUm, but the unit is always passed as "".
        /// </summary>
        public bool GetPrzArt(string cod, string codart, DateTime data, decimal qta, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(cod, codart, string.Empty, 0, data, qta, "", "", "", ref prz, out netto, out codPromo);
        }
        /// <summary>
        /// Looks up by customer class and article class only; list code, article and customer are
        /// left blank.
        /// </summary>
        public bool GetPrzClsAnaClsArt(DateTime data, decimal qta, string codClsAna, string codClsArt, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(string.Empty, string.Empty, string.Empty, 0, data, qta, codClsAna, codClsArt, "", ref prz, out netto, out codPromo);
        }

        /// <summary>
        /// Looks up by article and customer class, with the other filters blank.
        /// </summary>
        public bool GetPrzClsAnaCodArt(string codArt, DateTime data, decimal qta, string codClsAna, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(string.Empty, codArt, string.Empty, 0, data, qta, codClsAna, string.Empty, "", ref prz, out netto, out codPromo);
        }
        /// <summary>
        /// Looks up by customer and article class, with the other filters blank.
        /// </summary>
        public bool GetPrzCodAnaClsArt(string anaTipo,  int anaCod, DateTime data, decimal qta, string codClsArt, ref decimal prz, out bool netto, out string codPromo)
        {
            return GetPrz(string.Empty, string.Empty, anaTipo, anaCod, data, qta, string.Empty, codClsArt, "", ref prz, out netto, out codPromo);
        }
    }
}
