/*
 * Builds and keeps one shared, parameterized DbCommand per lookup query, so repeated reads of
 * tables such as Listini, Sconti, Provv, Articoli, ArticoliUm and the Progr* stock tables reuse
 * the same command object. Each property getter creates its command on first access through the
 * application's One object, sets the SQL text, declares typed parameters, and returns the stored
 * instance on every later access. Callers then fill in the parameter values and execute the
 * command. Some queries write values into their SQL text at build time: the current profile's
 * CodAz and the decimal count from OptionGlobal.ReadDecQta. After either of these changes,
 * InvalidateCache must run so that the next access rebuilds the text.
 */
using System.Data;
using System.Data.Common;
using One.Core.Extensions;
using LorleTec.Core.Extensions;
using One.Core.Data;
using LorleTec.Core;

namespace BriraRa.Data {

	/// <summary>
	/// All state is static: each command lives in a private static field that stays null until its
	/// getter first runs.
	/// </summary>
	public class CommandCache {
		
		/// <summary>
		/// Private, so the type is never instantiated and every access goes through the static
		/// members.
		/// </summary>
		private CommandCache() { }
		
		
		/// <summary>
		/// Sets every cached command field back to null, so each getter builds a fresh command on
		/// its next access. This is how queries that embed CodAz or the quantity decimal count pick
		/// up new values. Command objects already handed to callers keep their old text.
		/// </summary>
		public static void InvalidateCache() {
			commandArticoli				= null;
			commandBarcode				= null;

			commandListini				= null;
			commandListiniGrp			= null;
			commandSconti				= null;
			commandScontiGrp			= null;
			
      commandProvv				    = null;

			commandArticoliUmList		= null;
			commandArticoliUm			= null;
			commandArticoliUmConv		= null;
			commandArticoliUmConvFromTipo		= null;

			commandArticoliRiass		= null;

			commandAnagAbb				= null;
			
			commandProgrMag				= null;			
			commandProgrMagTmp		    = null;
			commandProgrLotti			= null;			
			commandProgrLottiTmp		= null;			
			commandProgrArt				= null;			
			
			commandFilesRig				= null;						
		}					

		public static DbCommand CommandListini {
			get {
				if (commandListini == null) {					
					commandListini	= Application.Current.One.CreateCommand();

					string sQuery = "SELECT Prz,Netto,CodPromo FROM Listini WHERE ";
					sQuery += "Az = @Az AND ";
					sQuery += "Cod = @Cod AND ";
					sQuery += "CodArt = @CodArt AND ";
					sQuery += "AnaTipo = @AnaTipo AND ";
					sQuery += "AnaCod = @AnaCod AND ";
					// The single @Data value must fall inside the row's DaData..AData range,
					// inclusive at both ends.
					sQuery += "(DaData <= @Data AND AData >= @Data) AND ";
					// Only rows whose AQta is at least the requested quantity qualify; for
					// example, with @Qta = 5, rows with AQta 10 and AQta 100 both match.
					sQuery += "AQta >= @Qta AND ";
					sQuery += "CodClsAna = @CodClsAna AND ";
					sQuery += "CodClsArt = @CodClsArt AND ";
					// Rows whose CodUm is empty, a single space or NULL match any requested unit,
					// alongside rows for the exact unit.
					sQuery += "(CodUm = @CodUm OR CodUm = '' OR CodUm = ' ' OR CodUm IS NULL) ";
					// Puts the preferred row first: the latest DaData, then the earliest AData,
					// then the smallest qualifying AQta (10 before 100 in the example above), then
					// CodUm descending. The last key places a non-empty unit code ahead of '' or '
					// '.
					sQuery += "ORDER BY DaData DESC, AData, AQta ASC, CodUM Desc";
					
					commandListini.CommandText	= sQuery;
					
					// Empties the collection first, so it holds exactly these ten parameters in
					// this order.
					commandListini.Parameters.Clear();
					commandListini.AddParameter("@Az",		DbType.Int16);
					commandListini.AddParameter("@Cod",		DbType.String,	3);
					commandListini.AddParameter("@CodArt",	DbType.String,	50);
					commandListini.AddParameter("@AnaTipo",	DbType.String,	1);
					commandListini.AddParameter("@AnaCod",	DbType.Int32);
					commandListini.AddParameter("@Data",	DbType.DateTime);
					commandListini.AddParameter("@Qta",		DbType.Decimal);
					commandListini.AddParameter("@CodClsAna",		DbType.String, 3);
					commandListini.AddParameter("@CodClsArt",		DbType.String, 3);					
					commandListini.AddParameter("@CodUm",		DbType.String, 3);	
				}

				return commandListini;
			}
		}

		public static DbCommand CommandListiniGrp {			
			get {
				if (commandListiniGrp == null) {
					commandListiniGrp	= Application.Current.One.CreateCommand();

					string sQuery = "SELECT Prz FROM ListiniGrp WHERE ";
					sQuery += "Az = @p1 AND ";
					sQuery += "Cod = @p2 AND ";
					sQuery += "(DaData <= @p3 AND AData >= @p4) AND ";
					sQuery += "(DaCodGMerc <= @p5 AND ACodGMerc >= @p6) AND ";
					sQuery += "(DaCodSGMerc <= @p7 AND ACodSGMerc >= @p8) AND ";
					sQuery += "AQta >= @p9 ";
					// Earliest AData first, then the smallest AQta that still meets @p9.
					sQuery += "ORDER BY AData, AQta ASC";
					
					commandListiniGrp.CommandText	= sQuery;
					
					commandListiniGrp.Parameters.Clear();
					commandListiniGrp.AddParameter("@p1", DbType.Int16);
					commandListiniGrp.AddParameter("@p2", DbType.String,	3);
					commandListiniGrp.AddParameter("@p3", DbType.DateTime);
					commandListiniGrp.AddParameter("@p4", DbType.DateTime);
					commandListiniGrp.AddParameter("@p5", DbType.String,	5);
					commandListiniGrp.AddParameter("@p6", DbType.String,	5);
					commandListiniGrp.AddParameter("@p7", DbType.String,	5);
					commandListiniGrp.AddParameter("@p8", DbType.String,	5);
					commandListiniGrp.AddParameter("@p9", DbType.Decimal);
				}

				return commandListiniGrp;
			}
		}

		/// <summary>
		/// Returns the six discount columns from Sconti for an exact match on article, counterpart,
		/// code and classes, within a date window and a quantity threshold.
		/// </summary>
		public static DbCommand CommandSconti {
			get
			{
				if (commandSconti == null) {					
					commandSconti	= Application.Current.One.CreateCommand();

					string sQuery = "SELECT Sco1, Sco2, Sco3, Sco4, Sco5, Sco6 FROM Sconti WHERE ";
					sQuery += "Az = @p1 AND ";
					sQuery += "CodArt = @p2 AND ";
					sQuery += "AnaTipo = @p3 AND ";
					sQuery += "AnaCod = @p4 AND ";
					sQuery += "Cod = @p5 AND ";
					sQuery += "CodClsAna = @p6 AND ";
					sQuery += "CodClsArt = @p7 AND ";
					sQuery += "(DaData <= @p8 AND AData >= @p9) AND ";
					// Sorts by AQta descending, so the largest qualifying threshold comes first.
					// With @p10 = 5 and rows at AQta 10 and 100, the 100 row is read first, and
					// ties go to the latest AData.
					sQuery += "AQta >= @p10 ORDER BY AQta DESC, AData DESC";
					
					commandSconti.CommandText	= sQuery;
					
					// Parameters are declared in the same order as @p1..@p10 appear in the WHERE
					// clause.
					commandSconti.AddParameter("@p1", DbType.Int16);
					commandSconti.AddParameter("@p2", DbType.String,	50);
					commandSconti.AddParameter("@p3", DbType.String,	1);
					commandSconti.AddParameter("@p4", DbType.Int32);
					commandSconti.AddParameter("@p5", DbType.String,	3);
					commandSconti.AddParameter("@p6", DbType.String, 3);
					commandSconti.AddParameter("@p7", DbType.String, 3);
					commandSconti.AddParameter("@p8", DbType.DateTime);
					commandSconti.AddParameter("@p9", DbType.DateTime);
					commandSconti.AddParameter("@p10", DbType.Decimal);
				}

				return commandSconti;
			}
		}

		/// <summary>
		/// Same six discount columns as CommandSconti, but read from ScontiGrp. Rows are matched by
		/// ranges on date, CodGMerc and CodSGMerc instead of by article and counterpart, and each
		/// range bound has its own parameter, as in CommandListiniGrp.
		/// </summary>
		public static DbCommand CommandScontiGrp {
			get
			{
				if (commandScontiGrp == null) {				
					commandScontiGrp	= Application.Current.One.CreateCommand();

					string sQuery = "SELECT Sco1, Sco2, Sco3, Sco4, Sco5, Sco6 FROM ScontiGrp WHERE ";
					sQuery += "Az = @p1 AND ";
					sQuery += "Cod = @p2 AND ";
					sQuery += "(DaData <= @p3 AND AData >= @p4) AND ";
					sQuery += "(DaCodGMerc <= @p5 AND ACodGMerc >= @p6) AND ";
					sQuery += "(DaCodSGMerc <= @p7 AND ACodSGMerc >= @p8) AND ";
					sQuery += "AQta >= @p9 ";
					// Same ordering as CommandSconti: largest qualifying AQta first, then latest
					// AData.
					sQuery += "ORDER BY AQta DESC, AData DESC";
					
					commandScontiGrp.CommandText	= sQuery;
					
					commandScontiGrp.AddParameter("@p1", DbType.Int16);
					commandScontiGrp.AddParameter("@p2", DbType.String,	3);
					commandScontiGrp.AddParameter("@p3", DbType.DateTime);
					commandScontiGrp.AddParameter("@p4", DbType.DateTime);
					commandScontiGrp.AddParameter("@p5", DbType.String,	5);
					commandScontiGrp.AddParameter("@p6", DbType.String,	5);
					commandScontiGrp.AddParameter("@p7", DbType.String,	5);
					commandScontiGrp.AddParameter("@p8", DbType.String,	5);
					commandScontiGrp.AddParameter("@p9", DbType.Decimal);
				}

				return commandScontiGrp;
			}
		}


        /// <summary>
        /// Fetches Perc and Valore from Provv for an article, counterpart and classes within a date
        /// window, matching either of two CodAge values.
        /// </summary>
        public static DbCommand CommandProvv
        {
            get
            {
                if (commandProvv == null)
                {
                    commandProvv = app.One.CreateCommand();

                    string sQuery = "SELECT Perc, Valore FROM Provv WHERE ";
                    sQuery += "Az = @p1 AND ";
                    // @p2 and @p3 are two alternative CodAge values; rows for either one qualify.
                    sQuery += "(CodAge = @p2 OR CodAge = @p3) AND ";
                    sQuery += "CodArt = @p4 AND ";
                    sQuery += "AnaTipo = @p5 AND ";
                    sQuery += "AnaCod = @p6 AND ";
                    sQuery += "CodClsAna = @p7 AND ";
                    sQuery += "CodClsArt = @p8 AND ";
                    sQuery += "(DaData <= @p9 AND AData >= @p10) ";
                    // Between the two CodAge values the higher one sorts first, then the higher
                    // CodPromo, then the latest DaData. CodPromo is used only for ordering and is
                    // not returned.
                    sQuery += "ORDER BY CodAge DESC, CodPromo DESC, DaData DESC";
                    // The configured data provider appends its own row-limit syntax with a limit
                    // of 1, so only the top row of this ordering comes back.
                    sQuery = app.Config.DataProvider.AddClauseLimit(1, sQuery);

                    commandProvv.CommandText = sQuery;

                    commandProvv.AddParameter("@p1", DbType.Int16);
                    commandProvv.AddParameter("@p2", DbType.String, 5);
                    commandProvv.AddParameter("@p3", DbType.String, 5);
                    commandProvv.AddParameter("@p4", DbType.String, 50);
                    commandProvv.AddParameter("@p5", DbType.String, 1);
                    commandProvv.AddParameter("@p6", DbType.Int32);
                    commandProvv.AddParameter("@p7", DbType.String, 3);
                    commandProvv.AddParameter("@p8", DbType.String, 3);
                    commandProvv.AddParameter("@p9", DbType.DateTime);
                    commandProvv.AddParameter("@p10", DbType.DateTime);
                }

                return commandProvv;
            }
        }


        /// <summary>
        /// Loads one article's master columns by exact Az and Cod.
        /// </summary>
        public static DbCommand CommandArticoli {
			get
			{
				if (commandArticoli == null) {
					commandArticoli	= app.One.CreateCommand();

					string sQuery = "SELECT Az, Cod, Des, DesAna, CodUm, CodUmVen, CodUmAcq, CodUmPrzVen, " +
						"CodUmPrzAcq, QtaConf, CodIva, CodClsSco, StaRec, Esaur, GesLotti, GesKit, GesMatr, " +
						"CodGMerc, CodSGMerc, CodRagr1, QtaMinOrd, DepAli, Starec FROM Articoli";
					sQuery += " WHERE Az = @p1 AND Cod = @p2";
					
					commandArticoli.CommandText	= sQuery;
			
					commandArticoli.AddParameter("@p1", DbType.Int16);
					commandArticoli.AddParameter("@p2", DbType.String, 50);
				}

				return commandArticoli;
			}
		}
		

		/// <summary>
		/// Reads stock figures from ProgrSta for one CodMag and CodArt, rounded to the configured
		/// number of quantity decimals. The decimal count and the company filter are read once,
		/// when the command is built, and written into the SQL text. They stay fixed until
		/// InvalidateCache runs.
		/// </summary>
		public static DbCommand CommandProgrMag {
			get	{
				if (commandProgrMag == null) {
					int decQta = OptionGlobal.ReadDecQta();
					
					commandProgrMag = app.One.CreateCommand();

					string sField = "";
					// SQL Server gets CONVERT to numeric(18, n) wrapped around COALESCE; any other
					// engine gets round(ifnull(...), n). For example, with decQta = 3, Esis
					// becomes CONVERT(numeric(18,3), COALESCE(p.Esis, 0)) or round(ifnull(p.Esis,
					// 0), 3). Either way a NULL figure comes back as 0.
					if (Application.Current.Config.DataProvider.EngineType == DbEngine.SqlServer) {
						sField = "CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.Esis, 0)) AS Esis, CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.ArtEsisDisp, 0)) AS ArtEsisDisp, CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.TotOrdVen, 0)) AS TotOrdVen, CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.TotOrdAcq, 0)) AS TotOrdAcq";
					}
					else { 
						sField	= "round(ifnull(p.Esis, 0), " + decQta.ToString() + ") AS Esis, round(ifnull(p.ArtEsisDisp, 0), " + decQta.ToString() + ") AS ArtEsisDisp, round(ifnull(p.TotOrdVen, 0), " + decQta.ToString() + ") AS TotOrdVen, round(ifnull(p.TotOrdAcq, 0), " + decQta.ToString() + ") AS TotOrdAcq";
					}
				
					string sQuery = "SELECT " + sField + " FROM ProgrSta p ";
					// The company code is inserted as a literal through Conversions.ToSql rather
					// than bound as a parameter, so callers set only CodMag and CodArt.
					sQuery += " WHERE p.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND (p.CodMag = @p1)";
					sQuery += " AND (p.CodArt = @p2)";

					commandProgrMag.CommandText	= sQuery;
				
					commandProgrMag.AddParameter("@p1", DbType.Int32); 
					commandProgrMag.AddParameter("@p2", DbType.String, 50);
				}

				return commandProgrMag;
			}
		}

		/// <summary>
		/// Same pattern as CommandProgrMag, read against ProgrMagTmp, and returning only Esis and
		/// TotOrdVen.
		/// </summary>
		public static DbCommand CommandProgrMagTmp {
			get	{
				if (commandProgrMagTmp == null) {
					int decQta	= OptionGlobal.ReadDecQta();
					
					commandProgrMagTmp = app.One.CreateCommand();

					string sField = "";
					if (Application.Current.Config.DataProvider.EngineType == DbEngine.SqlServer) {
						sField = "CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.Esis, 0)) AS Esis, CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.TotOrdVen, 0)) AS TotOrdVen";
					}
					else { 
						sField	= "round(ifnull(p.Esis, 0), " + decQta.ToString() + ") AS Esis, round(ifnull(p.TotOrdVen, 0), " + decQta.ToString() + ") AS TotOrdVen";
					}
				
					string sQuery = "SELECT " + sField + " FROM ProgrMagTmp p ";
					sQuery += " WHERE p.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND (p.CodMag = @p1)";
					sQuery += " AND (p.CodArt = @p2)";

					commandProgrMagTmp.CommandText	= sQuery;

					commandProgrMagTmp.AddParameter("@p1", DbType.Int32);
					commandProgrMagTmp.AddParameter("@p2", DbType.String, 50);
				}

				return commandProgrMagTmp;
			}
		}
				
		
		/// <summary>
		/// Returns CodLotto with its Esis from ProgrLotti for one CodMag and CodArt. CodLotto is
		/// not part of the filter, so every matching row comes back, each carrying its own
		/// CodLotto.
		/// </summary>
		public static DbCommand CommandProgrLotti {
			get
			{
				if (commandProgrLotti == null) {
					int decQta = OptionGlobal.ReadDecQta();
					
					commandProgrLotti = app.One.CreateCommand();
					
					// Only Esis is rounded; CodLotto is returned as stored.
					string sField = "CodLotto, ";
					if (Application.Current.Config.DataProvider.EngineType == DbEngine.SqlServer) {
						sField = sField + "CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.Esis, 0)) AS Esis";
					}
					else { 
						sField	= sField + "round(ifnull(p.Esis, 0), " + decQta.ToString() + ") AS Esis";
					}					
				
					string sQuery = "SELECT " + sField + " FROM ProgrLotti p ";
					sQuery += " WHERE p.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND (p.CodMag = @p1)";
					sQuery += " AND (p.CodArt = @p2)";

					commandProgrLotti.CommandText	= sQuery;
				
					commandProgrLotti.AddParameter("@p1", DbType.Int32); 
					commandProgrLotti.AddParameter("@p2", DbType.String, 50);
				}

				return commandProgrLotti;
			}
		}

		/// <summary>
		/// Same query as CommandProgrLotti, read from ProgrLottiTmp, with the same build-time
		/// decimal count and company literal.
		/// </summary>
		public static DbCommand CommandProgrLottiTmp {
			get {
				if (commandProgrLottiTmp == null) {
					int decQta = OptionGlobal.ReadDecQta();
					
					commandProgrLottiTmp = app.One.CreateCommand();
					
					string sField = "CodLotto, ";
					if (Application.Current.Config.DataProvider.EngineType == DbEngine.SqlServer) {
						sField = sField + "CONVERT(numeric(18," + decQta.ToString() + "), COALESCE(p.Esis, 0)) AS Esis";
					}
					else { 
						sField	= sField + "round(ifnull(p.Esis, 0), " + decQta.ToString() + ") AS Esis";
					}					
				
					string sQuery = "SELECT " + sField + " FROM ProgrLottiTmp p ";
					sQuery += " WHERE p.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND (p.CodMag = @p1)";
					sQuery += " AND (p.CodArt = @p2)";

					commandProgrLottiTmp.CommandText	= sQuery;
				
					commandProgrLottiTmp.AddParameter("@p1", DbType.Int32); 
					commandProgrLottiTmp.AddParameter("@p2", DbType.String, 50);
				}

				return commandProgrLottiTmp;
			}
		}

		/// <summary>
		/// Reads CostUlt, CostMed and OAPDataCons for one article. The company is fixed as a
		/// literal at build time, like the other Progr commands, and no rounding is applied here.
		/// </summary>
		public static DbCommand CommandProgrArt {
			get
			{
				if (commandProgrArt == null) {
					commandProgrArt = app.One.CreateCommand();
					
					string sQuery = "SELECT CostUlt, CostMed, OAPDataCons FROM ProgrArt p ";
					sQuery += " WHERE p.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND (p.CodArt = @p1)";

					commandProgrArt.CommandText	= sQuery;
				
					commandProgrArt.AddParameter("@p1", DbType.String, 50);
				}

				return commandProgrArt;
			}
		}
		

		/// <summary>
		/// Returns the Url column of FilesRig rows matching Cod, Tipo and CodArt, with the company
		/// literal embedded at build time. Tipo is bound as a single byte.
		/// </summary>
		public static DbCommand CommandFilesRig {
			get
			{
				if (commandFilesRig == null) {
					commandFilesRig = app.One.CreateCommand();
					
					string sQuery = "SELECT Url FROM FilesRig f ";
					sQuery += " WHERE f.Az = "+ Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
					sQuery += " AND f.Cod = @p1";
					sQuery += " AND f.Tipo = @p2";
					sQuery += " AND f.CodArt = @p3";

					commandFilesRig.CommandText	= sQuery;
				
					commandFilesRig.AddParameter("@p1", DbType.String, 5);
					commandFilesRig.AddParameter("@p2", DbType.Byte);
					commandFilesRig.AddParameter("@p3", DbType.String, 50);
				}

				return commandFilesRig;
			}
		}
		
		/// <summary>
		/// Resolves a barcode Code of up to 20 characters to its CodArt within one Az.
		/// </summary>
		public static DbCommand CommandBarcode {
			get	{
				if (commandBarcode == null) {
					commandBarcode = app.One.CreateCommand();
					
					string sQuery = "SELECT CodArt FROM Barcode";
					sQuery += " WHERE Az = @p1 AND Code = @p2";
					
					commandBarcode.CommandText	= sQuery;
					
					commandBarcode.AddParameter("@p1", DbType.Int16);
					commandBarcode.AddParameter("@p2", DbType.String, 20);
				}

				return commandBarcode;
			}
		}

		/// <summary>
		/// Lists every CodUm in ArticoliUm for an article, with no filter on Tipo.
		/// </summary>
		public static DbCommand CommandArticoliUmList {
			get	{
				if (commandArticoliUmList == null) {
					commandArticoliUmList = app.One.CreateCommand();
					
					string sQuery = "SELECT CodUm FROM ArticoliUm ";
					sQuery += "WHERE Az = @p1 AND CodArt = @p2";
					
					commandArticoliUmList.CommandText	= sQuery;
				
					commandArticoliUmList.AddParameter("@p1", DbType.Int16);
					commandArticoliUmList.AddParameter("@p2", DbType.String, 50);
				}

				return commandArticoliUmList;
			}
		}

		/// <summary>
		/// Returns the CodUm values of an article for a given Tipo. Unlike the other ArticoliUm
		/// commands, it uses named parameters.
		/// </summary>
		public static DbCommand CommandArticoliUm {
			get
			{
				if (commandArticoliUm == null) {
					commandArticoliUm = app.One.CreateCommand();
					
					string sQuery = "SELECT CodUm FROM ArticoliUm ";
					sQuery += "WHERE Az = @Az AND CodArt = @CodArt AND ";
					// coalesce turns a NULL Tipo into 0, so @Tipo = 0 also matches rows with no
					// Tipo. CommandArticoliUmConvFromTipo compares Tipo directly and never matches
					// those rows.
					sQuery += "coalesce(Tipo, 0) = @Tipo";

					commandArticoliUm.CommandText	= sQuery;
				
					commandArticoliUm.AddParameter("@Az", DbType.Int16);
					commandArticoliUm.AddParameter("@CodArt", DbType.String, 50);
					commandArticoliUm.AddParameter("@Tipo", DbType.Byte);
				}

				return commandArticoliUm;
			}
		}

		/// <summary>
		/// Reads the Conv value stored for one specific CodUm of an article.
		/// </summary>
		public static DbCommand CommandArticoliUmConv {
			get {
				if (commandArticoliUmConv == null) {
					commandArticoliUmConv = app.One.CreateCommand();
					
					string sQuery = "SELECT Conv FROM ArticoliUm";
					sQuery += " WHERE Az = @p1 AND CodArt = @p2 AND CodUm = @p3";

					commandArticoliUmConv.CommandText	= sQuery;
				
					commandArticoliUmConv.AddParameter("@p1", DbType.Int16);
					commandArticoliUmConv.AddParameter("@p2", DbType.String, 50);
					commandArticoliUmConv.AddParameter("@p3", DbType.String, 3);
				}

				return commandArticoliUmConv;
			}
		}

		public static DbCommand CommandArticoliUmConvFromTipo {
			get {
				if (commandArticoliUmConvFromTipo == null) {
					commandArticoliUmConvFromTipo = app.One.CreateCommand();
					
					string sQuery = "SELECT CodUm, Conv FROM ArticoliUm WHERE Az = @p1 AND CodArt = @p2 AND Tipo = @p3";

					commandArticoliUmConvFromTipo.CommandText	= sQuery;
				
					commandArticoliUmConvFromTipo.AddParameter("@p1", DbType.Int16);
					commandArticoliUmConvFromTipo.AddParameter("@p2", DbType.String, 50);
					commandArticoliUmConvFromTipo.AddParameter("@p3", DbType.Byte);
				}

				return commandArticoliUmConvFromTipo;
			}
		}

		/// <summary>
		/// Reads AnaCodCes, Tipo and Escl from ArticoliRiass on an exact match of all seven key
		/// columns.
		/// </summary>
		public static DbCommand CommandArticoliRiass {
			get
			{
				if (commandArticoliRiass == null) {
					commandArticoliRiass = app.One.CreateCommand();
					
					string sQuery = "SELECT AnaCodCes, Tipo, Escl FROM ArticoliRiass WHERE ";
					sQuery += "Az = @p1 AND ";
					sQuery += "AnaCodGrp = @p2 AND ";
					sQuery += "AnaCod = @p3 AND ";
					sQuery += "CodDest = @p4 AND ";
					sQuery += "CodArt = @p5 AND ";
					sQuery += "CodGMerc = @p6 AND ";
					sQuery += "CodSGMerc = @p7 ";
					// Rows with the higher Escl come first, then the higher AnaCodCes.
					sQuery += "ORDER BY Escl DESC, AnaCodCes DESC";
					
					commandArticoliRiass.CommandText	= sQuery;
					
					commandArticoliRiass.Parameters.Clear();
					commandArticoliRiass.AddParameter("@p1", DbType.Int16);
					commandArticoliRiass.AddParameter("@p2", DbType.Int32);
					commandArticoliRiass.AddParameter("@p3", DbType.Int32);
					commandArticoliRiass.AddParameter("@p4", DbType.String,	10);
					commandArticoliRiass.AddParameter("@p5", DbType.String,	50);
					commandArticoliRiass.AddParameter("@p6", DbType.String,	5);
					commandArticoliRiass.AddParameter("@p7", DbType.String,	5);
				}

				return commandArticoliRiass;
			}
		}	

		/// <summary>
		/// Reads TipoVend1, TipoVend2 and CodList from AnagAbb for the pair AnaCod1/AnaCod2. The
		/// match is positional, so swapping the two values looks up a different key.
		/// </summary>
		public static DbCommand CommandAnagAbb {
			get
			{
				if (commandAnagAbb == null) {
					commandAnagAbb = app.One.CreateCommand();
					
					string sQuery = "SELECT TipoVend1, TipoVend2, CodList FROM AnagAbb WHERE ";
					sQuery += "Az = @p1 AND ";
					sQuery += "AnaCod1 = @p2 AND ";
					sQuery += "AnaCod2 = @p3";
					
					commandAnagAbb.CommandText	= sQuery;
					
					commandAnagAbb.Parameters.Clear();
					commandAnagAbb.AddParameter("@p1", DbType.Int16);
					commandAnagAbb.AddParameter("@p2", DbType.Int32);
					commandAnagAbb.AddParameter("@p3", DbType.Int32);
				}

				return commandAnagAbb;
			}
		}	
		
		/// <summary>
		/// Holds the Application.Current reference taken once, when the class's static fields are
		/// initialized. Getters that build through app keep using that reference, while the others
		/// read Application.Current at each build.
		/// </summary>
		private static Application app = Application.Current; 
					
		/// <summary>
		/// Backing fields for the properties above; each is null until its getter runs. A new
		/// cached command also needs a line in InvalidateCache, or it will never be rebuilt.
		/// </summary>
		private static DbCommand commandArticoli	= null;
		private static DbCommand commandBarcode		= null;
		
		private static DbCommand commandListini	= null;
		private static DbCommand commandListiniGrp	= null;
		
		private static DbCommand commandSconti		= null;
		private static DbCommand commandScontiGrp	= null;

		private static DbCommand commandProvv		= null;

		private static DbCommand commandArticoliUmList		= null;
		private static DbCommand commandArticoliUm			= null;
		private static DbCommand commandArticoliUmConv		= null;
		private static DbCommand commandArticoliUmConvFromTipo		= null;

		private static DbCommand commandArticoliRiass		= null;

		private static DbCommand commandAnagAbb		= null;
		
		private static DbCommand commandProgrMag	= null;
		private static DbCommand commandProgrMagTmp		    = null;
		private static DbCommand commandProgrLotti	= null;
		private static DbCommand commandProgrLottiTmp		= null;
		private static DbCommand commandProgrArt	= null;
		
		private static DbCommand commandFilesRig	= null;				
	}
}
