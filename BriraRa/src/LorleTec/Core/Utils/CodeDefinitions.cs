/*
 * Turns a scanned barcode into article, lot, quantity, date and document values held in the public
 * fields of one instance. ParseBarcode strips control characters and hands over to
 * ParseBarcodeUnescaped. That method calls Defaults to clear earlier results, first tries the
 * custom layouts in Definitions, whose Structure letters route each character or segment into a
 * field, and then, if allowed, reads the code as a chain of GS1-128 application identifiers. Both
 * paths gather raw text into private buffers and convert it at the end, so Definitions must be
 * filled before parsing and results hold only until the next parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LorleTec.Core.Utils
{
	using Math = System.Math;

	public class CodeDefinitions
	{
		/// <summary>
		/// Definition that matched the last custom parse; null after Defaults, and so null whenever
		/// the GS1-128 path produced the result.
		/// </summary>
		public CodeDefinition UsedDefinition;
		public List<CodeDefinition> Definitions = new List<CodeDefinition>();
		public string Barcode;
		public string BarcodeGS128;
		public string CodArt;
		public string Matricola;
		public string Lotto;
		public string UM;
		public decimal Qta;
		public int Colli = 0;
		public DateTime DataProd;
		public DateTime DataScad;
		public DateTime DataCons;
		public DateTime DataConfez;
		public DateTime DataVendCons;
		public string DocColTipo;
		public short DocColAnno;
		public string DocColSerie;
		public int DocColNr;
		public int DocColRiga;
		public bool IsGS128 = false;
		public string Checksum;
		public string Pallet;

		//COMMESSA...
		public string CodComm;
		//Fine Commessa

		//ID articolo dal barcode...
		public string IdCodBar;
		//Fine id articolo dal barcode

		private string qtaInt = "";
		/// <summary>
		/// These buffers, together with qtaInt above, hold raw text captured by structure letters
		/// until ParseBarcodeStrPers converts it into Qta, DocColAnno, DocColNr, DocColRiga, Colli,
		/// DataProd and DataScad.
		/// </summary>
		private string qtaDec = "";
		private string docColAnno = "";
		private string docColNr = "";
		private string docColRiga = "";
		private string tmpColli = "";
		private string tmpDataProd = "";
		private string tmpDataScad = "";

		/// <summary>
		/// Characters cut off the front and back of the code by the matched definition's LungPref
		/// and LungSuff, offered as IdCodBar by CodBarDefin X and Y.
		/// </summary>
		private string prefisso = "";
		private string suffisso = "";
		/// <summary>
		/// GS1-128 application identifiers: code, description, F for fixed or V for variable
		/// length, and length (the maximum for V). A trailing lowercase y or n stands for one
		/// digit; for 310y that digit gives the number of decimals in the weight. Rows are tried in
		/// table order.
		/// </summary>
		private string[,] GS1_128Segments = {
		 {"00", "Serial Shipping Container Code (SSCC)", "F","18"},
		 {"01", "Global Trade Item Number (GTIN)", "F","14"},
		 {"02", "GTIN of Contained Trade Items", "F","14"},
		 {"10", "Batch/Lot Number   variable, up to 20", "V","20"},
		 {"11", "Production Date","F","6"},
		 {"12", "Due Date","F","6"},
		 {"13", "Packaging Date","F","6"},
		 {"15", "Sell by Date (Quality Control)","F","6"},
		 {"17", "Expiration Date","F","6"},
		 {"20", "Product Variant","F","2"},
		 {"30", "Count of items variable, up to 8", "V","8"},
		 {"21", "Serial Number  variable, up to 20", "V","20"},
		 {"22", "Secondary Data Fields variable, up to 29", "V","29"},
		 {"37", "Number of Units Contained variable, up to 8", "V","8"},
		 {"240", "Additional Product Identification variable, up to 30", "V","30"},
		 {"241", "Customer Part Number variable, up to 30", "V","30"},
		 {"242", "Made-to-Order Variation Number variable, up to 6", "V","6"},
		 {"250", "Secondary Serial Number variable, up to 30", "V","30"},
		 {"251", "Reference to Source Entity variable, up to 30", "V","30"},
		 {"253", "Global Document Type Identifier variable, 13-17", "V","17"},
		 {"254", "GLN Extension Component variable, up to 20", "V","10"},
		 {"310y", "Product Net Weight in kg","F","6"},
		 {"311y", "Product Length/1st Dimension, in meters","F","6"},
		 {"312y", "Product Width/Diameter/2nd Dimension, in meters","F","6"},
		 {"313y", "Product Depth/Thickness/Height/3rd Dimension, in meters","F","6"},
		 {"314y", "Product Area, in square meters","F","6"},
		 {"315y", "Product Net Volume, in liters","F","   6"},
		 {"316y", "Product Net Volume, in cubic meters","F","6"},
		 {"320y", "Product Net Weight, in pounds","F","6"},
		 {"321y", "Product Length/1st Dimension, in inches","F","6"},
		 {"322y", "Product Length/1st Dimension, in feet","F","6"},
		 {"323y", "Product Length/1st Dimension, in yards","F","6"},
		 {"324y", "Product Width/Diameter/2nd Dimension, in inches","F","6"},
		 {"325y", "Product Width/Diameter/2nd Dimension, in feet","F","6"},
		 {"326y", "Product Width/Diameter/2nd Dimension, in yards","F","6"},
		 {"327y", "Product Depth/Thickness/Height/3rd Dimension, in inches","F","6"},
		 {"328y", "Product Depth/Thickness/Height/3rd Dimension, in feet","F","6"},
		 {"329y", "Product Depth/Thickness/3rd Dimension, in yards","F","6"},
		 {"330y", "Container Gross Weight (kg)","F","6"},
		 {"331y", "Container Length/1st Dimension (Meters)","F","6"},
		 {"332y", "Container Width/Diameter/2nd Dimension (Meters)","F","6"},
		 {"333y", "Container Depth/Thickness/3rd Dimension (Meters)","F","6"},
		 {"334y", "Container Area (Square Meters)","F","6"},
		 {"335y", "Container Gross Volume (Liters)","F","6"},
		 {"336y", "Container Gross Volume (Cubic Meters)","F","6"},
		 {"340y", "Container Gross Weight (Pounds)","F","6"},
		 {"341y", "Container Length/1st Dimension, in inches","F","6"},
		 {"342y", "Container Length/1st Dimension, in feet","F","6"},
		 {"343y", "Container Length/1st Dimension in, in yards","F","6"},
		 {"344y", "Container Width/Diameter/2nd Dimension, in inches","F","6"},
		 {"345y", "Container Width/Diameter/2nd Dimension, in feet","F","6"},
		 {"346y", "Container Width/Diameter/2nd Dimension, in yards","F","6"},
		 {"347y", "Container Depth/Thickness/Height/3rd Dimension, in inches","F","6"},
		 {"348y", "Container Depth/Thickness/Height/3rd Dimension, in feet","F","6"},
		 {"349y", "Container Depth/Thickness/Height/3rd Dimension, in yards","F","6"},
		 {"350y", "Product Area (Square Inches)","F","6"},
		 {"351y", "Product Area (Square Feet)","F","6"},
		 {"352y", "Product Area (Square Yards)","F","6"},
		 {"353y", "Container Area (Square Inches)","F","6"},
		 {"354y", "Container Area (Square Feet)","F","6"},
		 {"355y", "Container Area (Square Yards)","F","6"},
		 {"356y", "Net Weight (Troy Ounces)","F","6"},
		 {"357y", "Net Weight/Volume (Ounces)","F","6"},
		 {"360y", "Product Volume (Quarts)","F","6"},
		 {"361y", "Product Volume (Gallons)","F","6"},
		 {"362y", "Container Gross Volume (Quarts)","F","6"},
		 {"363y", "Container Gross Volume (U.S. Gallons)","F","6"},
		 {"364y", "Product Volume (Cubic Inches)","F","6"},
		 {"365y", "Product Volume (Cubic Feet)","F","6"},
		 {"366y", "Product Volume (Cubic Yards)","F","6"},
		 {"367y", "Container Gross Volume (Cubic Inches)","F","6"},
		 {"368y", "Container Gross Volume (Cubic Feet)","F","6"},
		 {"369y", "Container Gross Volume (Cubic Yards)","F","6"},
		 {"400", "Customer Purchase Order Number    variable, up to 30", "V","30"},
		 {"401", "Consignment Number variable, up to 30", "V","30"},
		 {"402", "Bill of Lading number","F","17"},
		 {"403", "Routing code  variable, up to 30", "V","30"},
		 {"410", "Ship To/Deliver To Location Code (Global Location Number)","F","13"},
		 {"411", "Bill To/Invoice Location Code (Global Location Number)","F","13"},
		 {"412", "Purchase From Location Code (Global Location Number)","F","13"},
		 {"413", "Ship for, Deliver for, or Forward to Location Code (Global Location Number)","F","13"},
		 {"414", "Identification of a physical location (Global Location Number)","F","13"},
		 {"420", "Ship To/Deliver To Postal Code (Single Postal Authority)  variable, up to 20", "V","20"},
		 {"421", "Ship To/Deliver To Postal Code (with ISO country code)    variable, 3-15", "V","15"},
		 {"422", "Country of Origin (ISO country code)","F","3"},
		 {"423", "Country or countries of initial processing variable, 3-15", "V","15"},
		 {"424", "Country of processing","F","3"},
		 {"425", "Country of disassembly","F","3"},
		 {"426", "Country of full process chain","F","3"},
		 {"7001", "NATO Stock Number (NSN)","F","13"},
		 {"7002", "UN/ECE Meat Carcasses and cuts classification    variable, up to 30","F","30"},
		 {"7003", "expiration date and time","F","10"},
		 {"7004", "Active Potency   variable, up to 4", "V","4"},
		 {"703n", "Processor approval (with ISO country code) -- n indicates sequence number of several processors  variable, 3-30", "V","30"},
		 {"8001", "Roll Products - Width/Length/Core Diameter/Direction/Splices","F","14"},
		 {"8002", "Mobile phone identifier  variable, up to 20", "V","20"},
		 {"8003", "Global Returnable Asset Identifier   variable, 14-30", "V","30"},
		 {"8004", "Global Individual Asset Identifier   variable, up to 30", "V","30"},
		 {"8005", "Price per Unit of Measure","F","6"},
		 {"8006", "identification of the components of an item","F","18"},
		 {"8007", "International Bank Account Number    variable, up to 30", "V","30"},
		 {"8008", "Date/time of production  variable, 8-12", "V","12"},
		 {"8018", "Global Service Relation Number","F","18"},
		 {"8020", "Payment slip reference number    variable, up to 25", "V","25"},
		 {"8100", "Coupon Extended Code: Number System and Offer","F","6"},
		 {"8101", "Coupon Extended Code: Number System, Offer, End of Offer","F","10"},
		 {"8102", "Coupon Extended Code: Number System preceded by 0","F","2"},
		 {"8110", "Coupon code ID (North America)   variable, up to 30", "V","30"},
		 {"90", "Mutually Agreed Between Trading Partners   variable, up to 30", "V","30"},
		 {"91", "Internal Company Codes variable, up to 30", "V","30"},
		 {"92", "Internal Company Codes variable, up to 30", "V","30"},
		 {"93", "Internal Company Codes variable, up to 30", "V","30"},
		 {"94", "Internal Company Codes variable, up to 30", "V","30"},
		 {"95", "Internal Company Codes variable, up to 30", "V","30"},
		 {"96", "Internal Company Codes variable, up to 30", "V","30"},
		 {"97", "Internal Company Codes variable, up to 30", "V","30"},
		 {"98", "Internal Company Codes variable, up to 30", "V","30"},
		 {"99", "Internal Company Codes variable, up to 30", "V","30"}
	   };

		#region "Costruttori"
		public CodeDefinitions()
		{
			Defaults();
		}


		/// <summary>
		/// Resets every result field and buffer, and ParseBarcodeUnescaped calls it before each
		/// attempt. CodArt, Barcode, Lotto, Matricola and Pallet become null, and ParseString's +=
		/// still works on them because concatenating a char onto null yields a one-character
		/// string.
		/// </summary>
		public void Defaults()
		{
			UsedDefinition = null;
			Barcode = null;
			CodArt = null;
			Matricola = null;
			Lotto = null;
			UM = "";
			Qta = 0;
			Colli = 0;
			DocColTipo = "";
			DocColAnno = 0;
			DocColSerie = "";
			DocColNr = 0;
			DocColRiga = 0;
			IsGS128 = false;
			Checksum = "";
			BarcodeGS128 = "";
			DataScad = System.DateTime.MinValue;
			DataCons = System.DateTime.MinValue;
			DataConfez = System.DateTime.MinValue;
			DataProd = System.DateTime.MinValue;
			DataVendCons = System.DateTime.MinValue;
			qtaInt = "";
			qtaDec = "";
			docColAnno = "";
			docColNr = "";
			docColRiga = "";
			tmpColli = "";
			tmpDataProd = "";
			tmpDataScad = "";
			Pallet = null;
			//COMMESSA
			CodComm = "";
			//Fine Commessa
			//ID articolo dal barcode
			IdCodBar = "";
		}
		#endregion

		public string CodUmDefinition
		{
			get
			{
				if (UsedDefinition == null)
				{
					return "";
				}
				return UsedDefinition.CodUm;
			}
		}

		/// <summary>
		/// True when a custom definition matched or the code was read as GS1-128.
		/// </summary>
		public bool CodeDefinitionFound
		{
			get
			{
				return (UsedDefinition != null || IsGS128);
			}
		}

		/// <summary>
		/// Walks code and structure in step, and the uppercase letter at each position picks the
		/// field that receives the character. Other characters, such as '_' or literal digits, drop
		/// it, and data must be at least as long as code. Example: code 12345L07 with structure
		/// AAAAALLL gives CodArt 12345 and Lotto L07.
		/// </summary>
		private void ParseString(string code, string data)
		{
			for (int i = 0; i < code.Length; i++)
			{
				switch (data[i])
				{
					case 'A':
						CodArt += code[i];
						break;
					case 'B':
						Barcode += code[i];
						break;
					case 'C':
						tmpColli += code[i];
						break;
					case 'D':
						qtaDec += code[i];
						break;
					case 'L':
						Lotto += code[i];
						break;
					case 'M':
						Matricola += code[i];
						break;
					case 'N':
						docColNr += code[i];
						break;
					case 'O':
						docColAnno += code[i];
						break;
					case 'P':
						tmpDataProd += code[i];
						break;
					case 'Q':
						qtaInt += code[i];
						break;
					case 'R':
						docColRiga += code[i];
						break;
					case 'S':
						DocColSerie += code[i];
						break;
					case 'T':
						DocColTipo += code[i];
						break;
					case 'U':
						UM += code[i];
						break;
					case 'Z':
						tmpDataScad += code[i];
						break;
					case 'K':
						Checksum += code[i];
						break;
					case 'J':
						Pallet += code[i];
						break;
					//COMMESSA
					case 'E':
						CodComm += code[i];
						break;
						//Fine Commessa
				}
			}
		}

		/// <summary>
		/// The code needs at least 13 characters and must start with FNC1 or a digit; it is then
		/// consumed one identifier at a time. One unreadable segment clears Barcode and fails the
		/// whole code, while fields set by earlier segments keep their values.
		/// </summary>
		public bool ParseBarcodeGS1_128(string code)
		{

			if (string.IsNullOrEmpty(code))
			{
				return false;
			}
			if (code.Length < 13 || (code[0] != GS1_128_FNC1 && !char.IsNumber(code[0])))
			{
				return false;
			}
			Barcode = code;
			while (!string.IsNullOrEmpty(code))
			{
				IsGS128 = ParseBarcodeGS1_128Segment(ref code);
				if (!IsGS128)
				{
					Barcode = null;
					return false;
				}
			}
			// A code that carries only a count (AI 30) is taken as that many pieces: Colli 5 gives
			// Qta 5 and UM pz.
			if (string.IsNullOrEmpty(UM) && Qta == 0 && Colli != 0)
			{
				Qta = Colli;
				UM = "pz";
			}
			return true;
		}

		/// <summary>
		/// Character code of FNC1, which ends variable-length fields inside the scan.
		/// </summary>
		private const int GS1_128_FNC1 = 29;

		private bool ParseBarcodeGS1_128Segment(ref string code)
		{
			try
			{
				// An FNC1 that ends the previous variable-length field, or opens the scan, is
				// consumed here.
				code = code.TrimStart((char)GS1_128_FNC1);
				// An identifier plus data must remain; a leftover of two characters or fewer fails
				// the segment.
				if (code.Length <= 2)
				{
					return false;
				}

				// Candidate identifiers of two, three and four characters; the first table row
				// matching one of them decides how the segment is read and how much is consumed.
				string c2 = code.Substring(0, 2).ToLower();
				string c3 = "";
				if (code.Length >= 3)
				{
					c3 = code.Substring(0, 3).ToLower();
				}
				string c4 = "";
				if (code.Length >= 4)
				{
					c4 = code.Substring(0, 4).ToLower();
				}

				string segment;
				string supp;
				bool parsed = false;

				for (int i = 0; i <= GS1_128Segments.GetUpperBound(0); i++)
				{
					string GS128Id = GS1_128Segments[i, 0];
					int maxLength = int.Parse(GS1_128Segments[i, 3]);

					// Two-digit identifiers: the listed ones are stored, and any other passes only
					// when its full length is exactly what is left of the code.
					if (GS128Id.Length == 2 && GS128Id == c2)
					{
						switch (GS128Id)
						{
							// parsed stays false, so a barcode carrying AI 00 is rejected.
							case "00":
								break;
							// AI 01 carries a 14-digit GTIN, which ParseBarcodeGTIN14 splits into
							// BarcodeGS128 and CodArt.
							case "01":
								if (code.Length >= 16)
								{
									segment = code.Substring(2, 14);
									parsed = ParseBarcodeGTIN14(segment, out CodArt, out supp);
								}
								break;
							// GetSegmentLength gives the real lot length, so maxLength below
							// consumes only the lot and not the full 20 characters.
							case "10":
								maxLength = GetSegmentLength(code, 2, maxLength);
								Lotto = code.Substring(2, maxLength);
								parsed = true;
								break;
							case "11":
								if (code.Length >= 8)
								{
									parsed = ParseBarcodeGS1_128Date(code.Substring(2, 6), out DataProd);
								}
								break;
							case "12":
								if (code.Length >= 8)
								{
									parsed = ParseBarcodeGS1_128Date(code.Substring(2, 6), out DataCons);
								}
								break;
							case "13":
								if (code.Length >= 8)
								{
									parsed = ParseBarcodeGS1_128Date(code.Substring(2, 6), out DataConfez);
								}
								break;
							case "15":
								if (code.Length >= 8)
								{
									parsed = ParseBarcodeGS1_128Date(code.Substring(2, 6), out DataVendCons);
								}
								break;
							case "17":
								if (code.Length >= 8)
								{
									parsed = ParseBarcodeGS1_128Date(code.Substring(2, 6), out DataScad);
								}
								break;
							case "30":
								if (code.Length >= 3)
								{
									// Package count, read up to FNC1 or its 8-character limit.
									maxLength = GetSegmentLength(code, 2, maxLength);
									Colli = Conversions.ToInt(code.Substring(2, maxLength));
									parsed = true;
								}
								break;
							// Other two-digit identifiers are skipped without storing and are
							// accepted only as the last segment at full length, for example AI 20
							// followed by exactly 2 characters and nothing more.
							default:
								if (code.Length == 2 + maxLength)
								{
									parsed = true;
								}
								break;
						}
						// Removes identifier and data; Math.Min keeps Substring in range when
						// fewer characters remain than the table length.
						int len = Math.Min(2 + maxLength, code.Length);
						code = code.Substring(len);
						break;
					}
					if (GS128Id.Length == 3 && GS128Id == c3)
					{
						// Three-digit identifiers are accepted only when they fill exactly the
						// rest of the barcode, and are skipped by their maximum length, storing
						// nothing.
						if (code.Length == 3 + maxLength)
						{
							parsed = true;
						}
						int len = Math.Min(3 + maxLength, code.Length);
						code = code.Substring(len);
						break;
					}
					// Four-character rows ending in a letter match on their first three digits and
					// take the fourth character of the code as a digit parameter, for example 3102
					// under 310y.
					if (GS128Id.Length == 4)
					{
						// Only AI 310y is stored. Example: 3102001250 gives postDecimal 2, and
						// digits 001250 split into 0012 and 50, so Qta is 12.50 with UM kg. Every
						// other such identifier is skipped by its length and accepted once ten
						// characters remain.
						if (code.Length >= 10 && char.IsLetter(GS128Id[3]) && GS128Id.StartsWith(c3))
						{
							if (c3 == "310")
							{
								int postDecimal = int.Parse(c4[3].ToString());
								UM = "kg";
								segment = code.Substring(4, 6);
								Qta = Conversions.ToDecimal(segment.Substring(0, segment.Length - postDecimal) +
								 Conversions.CurrentNumberDecimalSeparator +
								 segment.Substring(segment.Length - postDecimal));
							}
							int len = Math.Min(4 + maxLength, code.Length);
							code = code.Substring(len);
							parsed = true;
							break;
						}
						else
						{
							// Fully numeric four-digit identifiers, such as 7001, follow the same
							// exact-fit rule as unknown two- and three-digit ones.
							if (GS128Id == c4)
							{
								if (code.Length == 4 + maxLength)
								{
									parsed = true;
								}
								int len = Math.Min(4 + maxLength, code.Length);
								code = code.Substring(len);
								break;
							}
						}
					}
				}
				// False when no table row matched the start of the code, or a matched row failed
				// its own check.
				return parsed;
			}
			catch (Exception err)
			{
				throw err;
			}
		}

		/// <summary>
		/// Counts data characters from startChar until FNC1, the end of the string or maxLength,
		/// whichever comes first. Example: 10AB12 followed by FNC1, with startChar 2 and maxLength
		/// 20, returns 4.
		/// </summary>
		private int GetSegmentLength(string segment, int startChar, int maxLength)
		{
			int i;
			int len = Math.Min(segment.Length - startChar, maxLength);
			for (i = 0; i < len; i++)
			{
				if (segment[i + startChar] == GS1_128_FNC1)
				{
					break;
				}
			}
			return i;
		}

		private bool ParseBarcodeSSCC(string segment, out string sscc)
		{
			sscc = segment.Substring(1, 16);
			return true;
		}

		/// <summary>
		/// Drops up to six leading zeros, then splits by the remaining length into company prefix
		/// and article code, leaving the last digit out for lengths 12 to 14. Example:
		/// 08012345678901 loses one zero and keeps 13 digits, giving prefix 8012345 and CodArt
		/// 67890. Lengths other than 14, 13, 12 and 8 give empty strings, and the result is always
		/// true.
		/// </summary>
		private bool ParseBarcodeGTIN14(string segment, out string codArt, out string companyPrefix)
		{
			int i;
			for (i = 0; i < 6; i++)
			{
				if (segment[i] != '0')
				{
					break;
				}
			}
			BarcodeGS128 = segment.Substring(i, segment.Length - i);
			switch (BarcodeGS128.Length)
			{
				case 14:
					companyPrefix = BarcodeGS128.Substring(0, 8);
					codArt = BarcodeGS128.Substring(8, 5);
					break;
				case 13:
					companyPrefix = BarcodeGS128.Substring(0, 7);
					codArt = BarcodeGS128.Substring(7, 5);
					break;
				case 12:
					companyPrefix = BarcodeGS128.Substring(0, 6);
					codArt = BarcodeGS128.Substring(6, 5);
					break;
				case 8:
					companyPrefix = BarcodeGS128.Substring(0, 4);
					codArt = BarcodeGS128.Substring(4, 4);
					break;
				default:
					companyPrefix = "";
					codArt = "";
					break;
			}
			return true;
		}

		/// <summary>
		/// Reads YYMMDD, putting YY below 80 in the 2000s and the rest in the 1900s, so 25 becomes
		/// 2025 and 85 becomes 1985. A month or day out of range, non-digits, or a day the month
		/// lacks, such as day 30 in month 2, give MinValue and false instead of an exception.
		/// </summary>
		private bool ParseBarcodeGS1_128Date(string yymmdd, out DateTime date)
		{
			int year, month, day;
			bool parsed = false;
			try
			{
				year = int.Parse(yymmdd.Substring(0, 2));
				month = int.Parse(yymmdd.Substring(2, 2));
				day = int.Parse(yymmdd.Substring(4, 2));
				if (year < 80)
				{
					year += 2000;
				}
				else
				{
					year += 1900;
				}
				if (month > 0 && month <= 12 && day > 0 && day <= 31)
				{
					date = new DateTime(year, month, day);
					parsed = true;
				}
				else
				{
					date = System.DateTime.MinValue;
				}
			}
			catch (Exception)
			{
				date = System.DateTime.MinValue;
			}
			return parsed;
		}
		/// <summary>
		/// Removes every control character, FNC1 (char 29) included, so codes passed through
		/// ParseBarcode reach the GS1-128 parser without field separators; null or empty input is
		/// returned as is.
		/// </summary>
		public string EscapeBarcode(string code)
		{
			if (string.IsNullOrEmpty(code))
			{
				return code ;
			}
			StringBuilder sb = new StringBuilder();
			foreach (char c in code)
			{
				if (!Char.IsControl(c))
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
		/// <summary>
		/// The default allowed list enables both custom layouts and GS1-128.
		/// </summary>
		public bool ParseBarcode(string code, string anaTipo, int anaCod, string codDocTipo, bool throwErrors)
		{
			return this.ParseBarcode(EscapeBarcode(code), anaTipo, anaCod, codDocTipo, "TBSTRBAR,BARCODE,EAN128", throwErrors);
		}

		public bool ParseBarcode(string code, string anaTipo, int anaCod, string codDocTipo, string allowedBarcodes, bool throwErrors)
		{
			return this.ParseBarcodeUnescaped( EscapeBarcode(code), anaTipo, anaCod, codDocTipo, allowedBarcodes, throwErrors);
		}

		/// <summary>
		/// Custom layouts are tried first and win, and GS1-128 is tried only if they fail. Defaults
		/// runs before each attempt, so the GS1 parse starts clean after a failed custom one.
		/// allowedBarcodes is matched by substring, so any text containing TBSTRBAR or EAN128
		/// enables that path.
		/// </summary>
		public bool ParseBarcodeUnescaped(string code, string anaTipo, int anaCod, string codDocTipo, string allowedBarcodes, bool throwErrors)
		{
			if (allowedBarcodes.IndexOf("TBSTRBAR") > -1)
			{
				Defaults();
				if (string.IsNullOrEmpty(code))
				{
					return false;
				}
				if (ParseBarcodeStrPers(code, anaTipo, anaCod, codDocTipo, throwErrors))
				{
					return true;
				}
			}
			if (allowedBarcodes.IndexOf("EAN128") > -1)
			{
				Defaults();
				return this.ParseBarcodeGS1_128(code);
			}
			return false;
		}

		/// <summary>
		/// Takes the first definition, in list order, whose filters fit and whose layout accepts
		/// the code; an empty or zero filter matches any value, and text filters ignore case.
		/// </summary>
		private bool ParseBarcodeStrPers(string barcode, string anaTipo, int anaCod, string codDocTipo, bool throwErrors)
		{

			if (Definitions.Count == 0)
			{
				return false;
			}
			string code = barcode;
			foreach (CodeDefinition def in Definitions)
			{
				if (string.IsNullOrEmpty(def.FilterAnaTipo) || string.Compare(def.FilterAnaTipo, anaTipo, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					if (def.FilterAnaCod == 0 || def.FilterAnaCod == anaCod)
					{
						if (string.IsNullOrEmpty(def.FilterCodDocTipo) || string.Compare(def.FilterCodDocTipo, codDocTipo, StringComparison.CurrentCultureIgnoreCase) == 0)
						{
							if (def.IsDefinitionValidFor(code))
							{
								UsedDefinition = def;
								break;
							}
						}
					}
				}
			}
			// Prefix and suffix are cut before the structure is applied, and they are kept so
			// IdCodBar can return them.
			if (UsedDefinition != null)
			{
				if (UsedDefinition.LungPref > 0)
				{
					prefisso = code.Substring(0, UsedDefinition.LungPref);
					code = code.Substring(UsedDefinition.LungPref, code.Length - UsedDefinition.LungPref);
				}
				if (UsedDefinition.LungSuff > 0)
				{
					suffisso = code.Substring(code.Length - UsedDefinition.LungSuff, UsedDefinition.LungSuff);
					code = code.Substring(0, code.Length - UsedDefinition.LungSuff);
				}

				// Fixed-length layouts map character by character, while variable-length ones
				// split both code and Structure on the separator characters and map segment to
				// segment.
				if (UsedDefinition.Type == BarcodeDefinitionTypes.FixedLength)
				{
					ParseString(code, UsedDefinition.Structure);
				}
				else
				{
					string[] segments = new string[] { code };
					// With no separator the code stays a single segment, and Split on an empty
					// character array splits the structure on white space, so the structure must
					// then be a single token.
					if (!string.IsNullOrEmpty(UsedDefinition.Separator))
					{
						segments = code.Split(UsedDefinition.Separator.ToCharArray());
					}
					string[] lengths = UsedDefinition.Structure.Split(UsedDefinition.Separator.ToCharArray());
					// A count mismatch ends the parse, throwing only when throwErrors is set;
					// UsedDefinition stays assigned.
					if (segments.Length != lengths.Length)
					{
						if (throwErrors)
						{
							throw new Exception("Attenzione, codice e struttura del barcode non corrispondono");
						}
						return false;
					}
					// A one-letter structure segment takes the whole code segment into its field.
					for (int i = 0; i < lengths.Length; i++)
					{
						switch (lengths[i])
						{
							case "A":
								CodArt = segments[i];
								break;
							case "B":
								Barcode = segments[i];
								break;
							case "C":
								tmpColli = segments[i];
								break;
							case "L":
								Lotto = segments[i];
								break;
							case "M":
								Matricola = segments[i];
								break;
							case "N":
								docColNr = segments[i];
								break;
							case "O":
								docColAnno = segments[i];
								break;
							case "P":
								tmpDataProd = segments[i];
								break;
							case "R":
								docColRiga = segments[i];
								break;
							case "S":
								DocColSerie = (segments[i]).Trim();
								break;
							case "T":
								DocColTipo = (segments[i]);
								break;
							case "U":
								UM = segments[i];
								break;
							case "Z":
								tmpDataScad = segments[i];
								break;
							case "Q":
								qtaInt = segments[i];
								break;
							case "D":
								qtaDec = segments[i];
								break;
							case "J":
								Pallet = segments[i];
								break;
							//COMMESSA
							case "E":
								CodComm = segments[i];
								break;
								//Fine Commessa							
							default:
								//Attendo lunghezza esatta per parsing
								if (lengths[i].StartsWith("Q") || lengths[i].StartsWith("D"))
								{
									// A longer structure segment starting with Q or D is mapped
									// per character, and only when the code segment is no longer
									// than it. Example: 1250 under QQQDD gives qtaInt 125 and
									// qtaDec 0.
									if (segments[i].Length <= lengths[i].Length)
									{
										ParseString(segments[i], lengths[i]);
									}
								}
								break;
						}
					}
				}
				// The constructor sets PadLeft only for fixed-length definitions with a separator.
				// The pad character is trimmed from the left of CodArt, Barcode and Lotto,
				// followed by surrounding white space.
				if (UsedDefinition.PadLeft != 0)
				{
					if (CodArt != null)
						CodArt = CodArt.TrimStart(UsedDefinition.PadLeft).Trim();
					if (Barcode != null)
						Barcode = Barcode.TrimStart(UsedDefinition.PadLeft).Trim();
					if (Lotto != null)
						Lotto = Lotto.TrimStart(UsedDefinition.PadLeft).Trim();
				}

				// The two quantity parts are joined with a dot and read with invariant culture:
				// qtaInt 12 and qtaDec 5 give 12.5. A missing integer part becomes 0, so qtaDec 75
				// alone gives 0.75.
				if (qtaInt != "" || qtaDec != "")
				{
					if (qtaInt == "")
					{
						qtaInt = "0";
					}
					Qta = decimal.Parse(qtaInt + "." + qtaDec, NumberFormatInfo.InvariantInfo);
				}
				// Dates follow the same YYMMDD rule as GS1-128, and a bad date leaves MinValue.
				if (!string.IsNullOrEmpty(tmpDataProd))
				{
					ParseBarcodeGS1_128Date(tmpDataProd, out DataProd);
				}
				if (!string.IsNullOrEmpty(tmpDataScad))
				{
					ParseBarcodeGS1_128Date(tmpDataScad, out DataScad);
				}
				// A non-numeric package count is ignored and Colli stays 0.
				if (!string.IsNullOrEmpty(tmpColli))
				{
					try
					{
						Colli = int.Parse(tmpColli);
					}
					catch
					{
					}
				}
				if (docColAnno != "")
				{
					DocColAnno = Conversions.ToShort(docColAnno);
				}
				if (docColNr != "")
				{
					DocColNr = Conversions.ToInt(docColNr);
				}
				if (docColRiga != "")
				{
					DocColRiga = Conversions.ToInt(docColRiga);
				}
				if (DocColSerie != "")
				{
					DocColSerie = DocColSerie.Trim();
				}
				// IdCodBar is the code without prefix and suffix for I, the prefix for X, the
				// suffix for Y, and otherwise the full code as received.
				switch (UsedDefinition.CodBarDefin)
				{
					case "I":
						IdCodBar = code;
						break;
					case "X":
						this.IdCodBar = this.prefisso;
						break;
					case "Y":
						IdCodBar = suffisso;
						break;
					case "":
					default:
						IdCodBar = barcode;
						break;
				}
				return true;
			}
			else
			{//Esco con falso nel caso non ci fosse nessuna definizione valida.
				return false;
			}
		}
	}
}
