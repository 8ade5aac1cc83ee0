using System;
using System.Data;
using System.IO;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
using LorleTec.Core.Data;



namespace LorleTec.Core
{
	/// <summary>
	/// Static conversion helpers for the data layer. Reader and row getters turn DBNull and a few
	/// exception types into a fixed default (0, false, empty string, Guid.Empty or
	/// DateTime.MinValue). String parsers are lenient about format, and the ToSql overloads render
	/// values as literals for SQL text.
	/// </summary>
	public class Conversions
	{
        /// <summary>
        /// Only InvalidCastException and NullReferenceException become 0. Any other exception from
        /// GetOrdinal or the getter reaches the caller.
        /// </summary>
        public static long ToLong(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                // GetInt64 does no conversion of its own, so a column whose provider type does not
                // map to long usually ends in the InvalidCastException path and returns 0.
                return (dr.IsDBNull(ord) ? 0 : dr.GetInt64(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        public static float ToFloat(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? 0 : dr.GetFloat(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        public static decimal ToDecimal(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? 0 : dr.GetDecimal(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        public static byte ToByte(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? (byte)0 : dr.GetByte(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        public static bool ToBool(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                // Short-circuit order matters: IsDBNull is checked first so GetBoolean is never
                // called on a null field.
                return (!(dr.IsDBNull(ord)) && dr.GetBoolean(ord));
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        public static DateTime ToDate(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                // DateTime.MinValue stands for a missing date here. ToDateForSql uses
                // SqlLiterals.SqlDateMin instead when the value must go back into SQL.
                return (dr.IsDBNull(ord) ? DateTime.MinValue : dr.GetDateTime(ord));
            }
            catch (InvalidCastException)
            {
                return DateTime.MinValue;
            }
            catch (NullReferenceException)
            {
                return DateTime.MinValue;
            }
        }

        public static int ToInt(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? 0 : dr.GetInt32(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }

        public static short ToShort(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? (short)0 : dr.GetInt16(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }

        public static double ToDouble(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? 0 : dr.GetDouble(ord));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        public static string ToString(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                // A null field gives string.Empty, not null, so callers cannot tell a null from an
                // empty string.
                return (dr.IsDBNull(ord) ? string.Empty : dr.GetString(ord));
            }
            catch (InvalidCastException)
            {
                return string.Empty;
            }
            catch (NullReferenceException)
            {
                return string.Empty;
            }
        }

        public static Guid ToGuid(IDataReader dr, string colname)
        {
            try
            {
                int ord = dr.GetOrdinal(colname);
                return (dr.IsDBNull(ord) ? Guid.Empty : dr.GetGuid(ord));
            }
            catch (InvalidCastException)
            {
                return Guid.Empty;
            }
            catch (NullReferenceException)
            {
                return Guid.Empty;
            }
        }

        public static T FromDb<T>(object dbvalue)
        {
            // A plain unbox, not a conversion: the boxed type must be exactly T (or its nullable
            // form). For example, a boxed int read as long throws InvalidCastException, which is
            // not caught here.
            return (dbvalue == null || dbvalue == DBNull.Value ? default(T) : (T)dbvalue);
        }
        /// <summary>
        /// ToInt
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="colname"></param>
        /// <returns></returns>
        public static int ToInt(DataRow dr, string colname)
        {
            try
            {
                // Convert.ToInt32 accepts strings and other numeric types, but FormatException and
                // OverflowException are not caught and reach the caller.
                return (dr.IsNull(colname) ? 0 : Convert.ToInt32(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        /// <summary>
        /// ToInt
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="column"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static int ToInt(DataRow dr, DataColumn column, DataRowVersion version)
        {
            try
            {
                // The null test and the read both use the same row version, so an Original value
                // is never mixed with a Current one.
                return (dr.IsNull(column, version) ? 0 : Convert.ToInt32(dr[column.ColumnName, version]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static long ToLong(DataRow dr, string colname)
		{
            try
            {
                return (dr.IsNull(colname) ? 0 : Convert.ToInt64(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
		}
        /// <summary>
        /// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
        /// </summary>
        /// <param name="dr">DataRow da estrarre il dato</param>
        /// <param name="colname">Colonna da estrarre</param>
        /// <returns></returns>
        public static byte ToByte(DataRow dr, string colname)
        {
            try
            {
                return (dr.IsNull(colname) ? (byte)0 : Convert.ToByte(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }

            /// <summary>
            /// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
            /// </summary>
            /// <param name="dr">DataRow da estrarre il dato</param>
            /// <param name="colname">Colonna da estrarre</param>
            /// <returns></returns>
            public static Guid ToGuid(DataRow dr, string colname)
            {
                try
                {
                    // An unbox, not a conversion: a Guid stored as string or byte[] throws
                    // InvalidCastException, which returns Guid.Empty.
                    return (dr.IsNull(colname) ? Guid.Empty : (Guid)dr[colname]);
                }
                catch (InvalidCastException)
                {
                    return Guid.Empty;
                }
                catch (NullReferenceException)
                {
                    return Guid.Empty;
                }
            }
            /// <summary>
            /// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
            /// </summary>
            /// <param name="dr">DataRow da estrarre il dato</param>
            /// <param name="colname">Colonna da estrarre</param>
            /// <returns></returns>
            public static short ToShort(DataRow dr, string colname)
        {
            try
            {
                return (dr.IsNull(colname) ? (short)0 : Convert.ToInt16(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
        /// <summary>
        /// ToShort
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="column"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static short ToShort(DataRow dr, DataColumn column, DataRowVersion version)
        {
            try
            {
                return (dr.IsNull(column, version) ? (short)0 : Convert.ToInt16(dr[column.ColumnName, version]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static double ToDouble(DataRow dr, string colname)
		{
            try
            {
                return (dr.IsNull(colname) ? 0 : Convert.ToDouble(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
		}
        /// <summary>
        /// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
        /// </summary>
        /// <param name="dr">DataRow da estrarre il dato</param>
        /// <param name="colname">Colonna da estrarre</param>
        /// <returns></returns>
        public static float ToFloat(DataRow dr, string colname)
        {
            try
            {
                return (dr.IsNull(colname) ? 0 : Convert.ToSingle(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static decimal ToDecimal(DataRow dr, string colname)
		{
            try
            {
                return (dr.IsNull(colname) ? 0 : Convert.ToDecimal(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
		}
        /// <summary>
        /// ToDecimal
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="column"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static decimal ToDecimal(DataRow dr, DataColumn column, DataRowVersion version)
        {
            try
            {
                return (dr.IsNull(column, version) ? 0 : Convert.ToDecimal(dr[column.ColumnName, version]));
            }
            catch (InvalidCastException)
            {
                return 0;
            }
            catch (NullReferenceException)
            {
                return 0;
            }
        }
		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static bool ToBool(DataRow dr, string colname)
		{
            try
            {
                return (!dr.IsNull(colname) && Convert.ToBoolean(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
		}

		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static DateTime ToDate(DataRow dr, string colname)
		{
			return ToDate(dr,colname,DateTime.MinValue);
		}

        /// <summary>
        /// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
        /// </summary>
        /// <param name="dr">DataRow da estrarre il dato</param>
        /// <param name="colname">Colonna da estrarre</param>
        /// <param name="dataMin">Data minima per la colonna</param>
        /// <returns></returns>
		public static DateTime ToDate(DataRow dr, string colname, DateTime dataMin)
		{
            try
            {
                // Convert.ToDateTime parses strings with the current culture. A FormatException
                // from it is not caught.
                return (dr.IsNull(colname) ? dataMin : Convert.ToDateTime(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return dataMin;
            }
            catch (NullReferenceException)
            {
                return dataMin;
            }
		}

        public static DateTime ToDateForSql(DataRow dr, string colname)
        {
            // Uses SqlLiterals.SqlDateMin as the fallback, so a null or uncastable cell yields
            // that value instead of DateTime.MinValue.
            return ToDate(dr, colname, SqlLiterals.SqlDateMin);
        }

		/// <summary>
		/// Applica una conversione alla colonna, restituendo eventualmente il valore di default se il dato è null
		/// </summary>
		/// <param name="dr">DataRow da estrarre il dato</param>
		/// <param name="colname">Colonna da estrarre</param>
		/// <returns></returns>
		public static string ToString(DataRow dr, string colname)
		{
            try
            {
                return (dr.IsNull(colname) ? string.Empty : Convert.ToString(dr[colname]));
            }
            catch (InvalidCastException)
            {
                return string.Empty;
            }
            catch (NullReferenceException)
            {
                return string.Empty;
            }
		}
        /// <summary>
        /// ToString
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="column"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string ToString(DataRow dr, DataColumn column, DataRowVersion version)
        {
            try
            {
                return (dr.IsNull(column, version) ? string.Empty : Convert.ToString(dr[column.ColumnName, version]));
            }
            catch (InvalidCastException)
            {
                return string.Empty;
            }
            catch (NullReferenceException)
            {
                return string.Empty;
            }
        }
		/// <summary>
		/// Converte un DataRow in in un nullable
		/// </summary>
		/// <param name="dr">Datarow</param>
		/// <param name="colname">Colonna del datarow da convertire</param>
		/// <returns></returns>
		public static Nullable<T> ToNullable<T>(DataRow dr, string colname) where T : struct
		{
			// Starts as null so that a DBNull cell falls through to the final return with no
			// value.
			Nullable<T> retVal;
			retVal = null;
			try
			{
				if (dr.IsNull(colname))
				{
					retVal = null;
				}
				else
				{
					// Unbox to T: the cell must hold exactly T. Any other type goes to the
					// InvalidCastException branch.
					return new Nullable<T>((T)dr[colname]);
				}
			}
			catch (InvalidCastException)
			{
				// A cast failure gives a Nullable that holds T's empty value (0, false,
				// MinValue...), not null. For a T that GetDefaultEmptyValue does not list,
				// ArgumentException is thrown from inside this catch.
				return new Nullable<T>((T)GetDefaultEmptyValue(typeof(T)));
			}
			catch
			{
				throw;
			}
			return retVal;
		}
		/// <summary>
		/// Converte una stringa timestamp (hh.mm) in un valore TimeSpan. 
		/// Se il valore e' non valido o null restituisce un valore vuoto
		/// </summary>
		/// <param name="dr">Datarow da cui prelevare il dato</param>
		/// <param name="colname">Colonna da cui prelevare il dato</param>
		/// <returns>TimeSpan - valore convertito</returns>
		public static TimeSpan ToTimeSpan(DataRow dr, string colname)
		{
			return ToTimeSpan(dr,colname,TimeSpan.Zero);
		}
		/// <summary>
		/// Converte una stringa timestamp (hh.mm) in un valore TimeSpan. 
		/// Se il valore e' non valido o null restituisce il valore passato alla funzione.
		/// </summary>
		/// <param name="dr">Datarow da cui prelevare il dato</param>
		/// <param name="colname">Colonna da cui prelevare il dato</param>
		/// <param name="defaultValue">Valore di TimeSpan da restituire in caso di null</param>
		/// <returns>TimeSpan - valore convertito</returns>
		public static TimeSpan ToTimeSpan(DataRow dr, string colname, TimeSpan defaultValue)
		{
			// Reads a time written as hours and minutes with a separator, for example "10,30",
			// "10:30" or "10.30", into a TimeSpan of 10h30m.
			TimeSpan ret;

			try
			{
				if (dr.IsNull(colname))
				{
					ret = defaultValue;
				}
				else
				{
					string val = dr[colname].ToString();
					/*  
					 * Il timestamp può arrivare in mille modi diversi: 
					 * 10,30 10:30 1030
					 * si cerca di separare il numero con i seguenti separatori:
					 * , : .
					 */ 
					char[] separators = new char[]{'.',',',':'};
					string[] arrayTime = null;

					// The first separator found in the order '.', ',', ':' wins. "10.30" splits on
					// '.' even if another separator also appears.
					foreach(char sep in separators)
					{
						if ( val.IndexOf(sep) != -1)
						{
							arrayTime = val.Split(sep);
							break;
						}
					}
					// With no separator the text must be a whole number below 24, read as full
					// hours. "8" becomes 8h00m. Anything else leaves arrayTime null.
					if (arrayTime == null )
					{
						int tmp = 0;
						if ( TryParseInt(val , out tmp) )
						{
							if(tmp <24 )
								arrayTime = new string[]{val,"0"};
						}
					}


					// Unrecognised shapes throw InvalidCastException, which the catch below
					// rethrows on purpose so the caller sees the column and value. Only other
					// failures fall back to defaultValue.
					if (arrayTime == null || arrayTime.Length != 2)
						// Cerco di dare una risposta più significativa
						throw new InvalidCastException(string.Format("Conversione timestamp non supportata per la colonna {0}: {1}", 
							colname, val));

					// Int32.Parse uses the current culture. A minutes part of 60 or more is
					// carried into hours by the TimeSpan constructor, so "1.75" becomes 2h15m.
					ret = new TimeSpan(Int32.Parse(arrayTime[0]),Int32.Parse(arrayTime[1]), 0);
				}
				return ret;
			}
			catch( InvalidCastException )
			{ 
				// Rethrown so this specific message is not swallowed by the catch-all below.
				throw;
			}
			catch(Exception)
			{ 
				/*
				 * Tiene tutto il resto potrebbe essere anche un'exception del 
				 * tipo index out of range o simili nel momento in cui il dato
				 * è assurdo
				 */
				return defaultValue;
			}
		}
		/// <summary>
		/// Converte un valore dati di tipo centigiorni in TimeSpan
		/// </summary>
		/// <param name="dr">DataRow da cui estrarre il dato</param>
		/// <param name="colname">Colonna da cui estrarre il dato</param>
		/// <returns></returns>
		public static TimeSpan ToTimeSpanCent(DataRow dr, string colname)
		{
			return ToTimeSpanCent(dr,colname,TimeSpan.Zero);
		}
		/// <summary>
		/// Converte un valore dati di tipo centigiorni in timespan fornendo un valore 
		/// di ritorno nel caso in cui il valore dati sia null
		/// </summary>
		/// <param name="dr">DataRow da cui estrarre il dato</param>
		/// <param name="colname">Colonna da cui estrarre il dato</param>
		/// <param name="defaultValue">Valore da restituire nel caso di valore dati null</param>
		/// <returns></returns>
		public static TimeSpan ToTimeSpanCent(DataRow dr, string colname, TimeSpan defaultValue)
		{
			TimeSpan ret;

			try
			{
				if (dr.IsNull(colname))
				{
					ret = defaultValue;
				}
				else
				{
					
					// The same splitting rules as ToTimeSpan, but the two parts are then read as a
					// decimal number of hours in hundredths.
					string val = dr[colname].ToString();
					/*  
					 * Il timestamp può arrivare in mille modi diversi: 
					 * 10,30 10:30 1030
					 * si cerca di separare il numero con i seguenti separatori:
					 * , : .
					 */ 
					char[] separators = new char[]{'.',',',':'};
					string[] arrayTime = null;

					foreach(char sep in separators)
					{
						if ( val.IndexOf(sep) != -1)
						{
							arrayTime = val.Split(sep);
							break;
						}
					}
					if (arrayTime == null )
					{
						int tmp = 0;
						if ( TryParseInt(val , out tmp) )
						{
							if(tmp <24 )
								arrayTime = new string[]{val,"0"};
						}
					}

					if (arrayTime == null || arrayTime.Length != 2)
						// Cerco di dare una risposta più significativa
						throw new InvalidCastException(string.Format("Conversione timestamp non supportata per la colonna {0}: {1}", 
							colname, val));

					// The parts are joined with the current culture's decimal separator so
					// float.Parse reads them back in that culture. Any FormatException it raises
					// is caught by the catch-all below and gives defaultValue.
					ret = ToTimeSpanCent(
						float.Parse(arrayTime[0] + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + arrayTime[1])
						, defaultValue);

				}
				return ret;
			}
			catch( InvalidCastException )
			{ 
				throw;
			}
			catch(Exception)
			{ 
				/*
				 * Tiene tutto il resto potrebbe essere anche un'exception del 
				 * tipo index out of range o simili nel momento in cui il dato
				 * è assurdo
				 */
				return defaultValue;
			}
		}
		/// <summary>
		/// Rimuove il prefisso dalla stringa (cerca un _) e trasforma il nome della variabile
		/// in Nome Variabile.
		/// </summary>
		/// <param name="value">Variabile da convertire</param>
		/// <returns></returns>
        public static string BeautifyString(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            // Drops any directory and extension first, so "Forms/txt_FirstName.cs" is treated as
            // "txt_FirstName".
            var name = Path.GetFileNameWithoutExtension(value);
            var pos = name.IndexOf('_');
            // Only an underscore within the first six characters counts as a prefix.
            // "txt_FirstName" becomes "FirstName", while in "LongName_Part" the underscore only
            // becomes a space.
            if (pos >= 0 && pos <= 5)
            {
                name = name.Substring(pos + 1);
            }
            name = name.Replace("_", " ");
            var was_not_upper_case = false;
            var sb = new StringBuilder(name.Length);
            // Inserts a space before an uppercase letter that follows a non-uppercase one.
            // "FirstName" becomes "First Name". A run of capitals like "ABCDef" is not split, and
            // a letter after a space also gets no extra space.
            foreach(var val in name)
            {
                var is_upper_case = char.IsUpper(val);

                if (is_upper_case && was_not_upper_case)
                {
                    sb.Append(' ');
                }
                sb.Append(val);
                was_not_upper_case = !is_upper_case;
            }
            name = sb.ToString();
            return name;
        }
        
		/// <summary>
		/// Formatta un oggetto di tipo enum, per adeguarlo alle necessità di formattazione
		/// </summary>
		/// <param name="enumType">Tipo di enum</param>
		/// <param name="value">Oggetto da formattare</param>
		/// <param name="format">Stringa di formattazione</param>
		/// <returns></returns>
		public static string FormatEnum(Type enumType,object value,string format = "G")
		{
			return Enum.Format(enumType, value, format);
		}
		/// <summary>
		/// Try Parse di interi
		/// </summary>
		/// <param name="s"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool TryParseInt(string s , out int result)
		{
			return int.TryParse(s, out result);
		}
		/// <summary>
		/// Try Parse di date
		/// </summary>
		/// <param name="s"></param>
		/// <param name="result"></param>
		/// <returns></returns>
		public static bool TryParseDateTime(string s, out DateTime result)
		{
			return DateTime.TryParse(s, out result);
		}

	

		/// <summary>
		/// Torna valore di default per il sql
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		internal static Object GetDefaultEmptyValueForSql(Type type)
		{
			Object o = GetDefaultEmptyValue(type);
			// DateTime defaults to MinValue, which lies below SqlDateMin, so it is raised to
			// SqlDateMin for use in SQL. Other types pass through unchanged.
			if (typeof(DateTime).GetTypeInfo().IsAssignableFrom(type.GetTypeInfo()) && ((DateTime)o) < SqlLiterals.SqlDateMin)
				o = SqlLiterals.SqlDateMin;

			return o;

		}

		/// <summary>
		/// Converte un oggetto in oggetto di tipo T, in caso di errore lancia una eccezione
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value">Valore da convertire</param>
		/// <returns></returns>
		public static T ChangeType<T>(Object value)
		{
			T op;
			try
			{
				// Strings headed for a non-string type go through this class's lenient parsers.
				// Parse failures therefore yield 0, false or MinValue instead of throwing.
				if (value != null && value != DBNull.Value && value.GetType() == typeof(string) && typeof(T) != typeof(string))
				{
					Type st = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
					if (st == typeof(DateTime))
						op = (T)(Object)Conversions.ToDate(value.ToString());
					else if (st == typeof(bool))
						op = (T)(Object)(Conversions.ToBool(value.ToString()) || Conversions.ToInt(value.ToString()) != 0);
					else if (st == typeof(decimal))
						op = (T)(Object)Conversions.ToDecimal(value.ToString());
					else if (st == typeof(byte))
						op = (T)(Object)Conversions.ToByte(value.ToString());
					else if (st == typeof(short))
						op = (T)(Object)Conversions.ToShort(value.ToString());
					else if (st == typeof(int))
						op = (T)(Object)Conversions.ToInt(value.ToString());
					else if (st == typeof(long))
						op = (T)(Object)Conversions.ToLong(value.ToString());
					else if (st == typeof(Single))
						op = (T)(Object)Conversions.ToFloat(value.ToString());
					else if (st == typeof(Double))
						op = (T)(Object)Conversions.ToDouble(value.ToString());
					else
						op = (T)value;
				}
				else
				{
					Type t = typeof(T);
					// Nullable targets convert to their underlying type, because
					// Convert.ChangeType cannot target Nullable<T> directly.
					t = Nullable.GetUnderlyingType(t) ?? t;
					if (t == typeof(string))
					{
						// null or DBNull becomes "" for string targets, never null.
						if (value == null || value == DBNull.Value)
							value = Convert.ChangeType("", t);
					}
					// A byte[] of a Guid target is read as the Guid's raw bytes. The Guid
					// constructor requires exactly 16 of them.
					if (t == typeof(Guid) && value != null && value.GetType() == typeof(byte[]))
						value = Convert.ChangeType(new Guid((byte[])value), t);
					else
					{
						// null or DBNull becomes default(T): null for reference and nullable
						// types, 0 or false for value types.
						value = (value == null) || (value == DBNull.Value) ? default(T) : Convert.ChangeType(value, t);
					}
					op = (T)value;
				}

			}
			catch (Exception )
			{
				// Rethrows unchanged. Conversion errors are deliberately not hidden in this
				// method.
				throw;
			}
			return op;
		}


		/// <summary>
		/// Fornisce il corrispondente valore di default da usare per un determinato tipo
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Object GetDefaultEmptyValue(Type type)
		{
			// Nullable forms map to the same non-null value as their base type. Guid and string
			// are matched only in their plain form. Any other type throws.
			if (type == typeof(Int32) || type == typeof(Nullable<Int32>))
			{
				return Convert.ToInt32(0);
			}
			else if (type == typeof(Int64) || type == typeof(Nullable<Int64>))
			{
				return Convert.ToInt64(0);
			}
			else if (type == typeof(byte) || type == typeof(Nullable<byte>))
			{
				return Convert.ToByte(0);
			}
			else if (type == typeof(Int16) || type == typeof(Nullable<Int16>))
			{
				return Convert.ToInt16(0);
			}
			else if (type == typeof(DateTime) || type == typeof(Nullable<DateTime>))
			{
				return Convert.ToDateTime(DateTime.MinValue);

			}
			else if (type == typeof(decimal) || type == typeof(Nullable<decimal>))
			{
				return Convert.ToDecimal(0);
			}
			else if (type == typeof(float) || type == typeof(Nullable<float>))
			{
				return Convert.ToSingle(0);
			}
			else if (type == typeof(Double) || type == typeof(Nullable<Double>))
			{
				return Convert.ToDouble(0);
			}
			else if (type == typeof(bool) || type == typeof(Nullable<bool>))
			{
				return Convert.ToBoolean(false);
			}
			else if (type == typeof(Guid))
			{
				return Guid.Empty;
			}
			else if (type == typeof(string))
			{
				return "";
			}
			throw new ArgumentException(type.ToString() + " is not a supported type");
		}
		/// <summary>
		/// Se il primo parametro è null, restitusce una stringa vuota altrimenti restituisce il primo parametro
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string EmptyIfNull(string data)
		{
			return (data == null ? "" : data);
		}

		#region conversioni stringa/bytes
		public static byte[] ToByteArray(String s)
		{
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetBytes(s);
		}
		#region metodi per Ip e balrog
		public static String ByteArrayToString(  byte[] ba  )
		{
			// Each byte becomes two uppercase hex digits, so [0x0A, 0xFF] becomes "0AFF".
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach( byte b in ba )
				hex.AppendFormat("{0:X2}", b);
			return hex.ToString();
		}
		public static byte[] HexStringToBytes(String hexString)
		{
			// Length and every character are checked before any byte is built, so a bad string
			// throws ArgumentException and no partial array is produced.
			if((hexString.Length%2) != 0)
				throw(new ArgumentException("Lunghezza HexString non valida"));
			for(int i=0; i<hexString.Length;i++)
			{
				if(!Conversions.IsHexDigit(hexString[i]))
					throw(new ArgumentException("HexString non valida"));
			}
			byte[] buff = new byte [hexString.Length/2];
			int sPos = 0;
			string hexSlice;
			for(int i=0;i<buff.Length;i++)
			{
				// Takes characters in pairs, high digit first: "0AFF" gives [0x0A, 0xFF].
				hexSlice = new String(new char[]{hexString[sPos], hexString[sPos+1]});
				buff[i]= HexToByte(hexSlice);
				sPos+=2;
			}
			return buff;
		}

		public static String ToHexString(byte [] bytes)
		{
			String s = "";
			for(int i=0;i<bytes.Length;i++)
			{
				s = s + bytes[i].ToString("X2");
			}
			return s;
		}

		/// <summary>
		/// Verifica che il char passato sia valido per l'esadecimale
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static bool IsHexDigit(Char c)
		{
			int numChar;
			int numA = Convert.ToInt32('A');
			int num1 = Convert.ToInt32('0');
			// Uppercased first, so 'a' through 'f' pass as well as 'A' through 'F'.
			c = Char.ToUpper(c);
			numChar = Convert.ToInt32(c);
			// Accepts 'A' through 'F' (six codes from 'A') and '0' through '9' (ten codes from
			// '0'). Nothing else.
			if(numChar >= numA && numChar < (numA + 6))
				return true;
			if(numChar >= num1 && numChar < (num1 + 10))
				return true;
			return false;
		}

		/// <summary>
		/// Converte il numero hex in un byte
		/// </summary>
		/// <param name="hex"></param>
		/// <returns></returns>
		public static byte HexToByte(String hex)
		{
			// Accepts one or two digits. byte.Parse with HexNumber rejects a leading sign or
			// prefix.
			if (hex.Length > 2 || hex.Length <= 0)
				throw new ArgumentException("Lunghezza hex non valida");
			return byte.Parse(hex, NumberStyles.HexNumber);
		}
		#endregion

		public static string ToString(byte[] b )
		{
			// UTF-16 little-endian, the counterpart of ToByteArray(string). Each char takes two
			// bytes.
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetString(b,0,b.Length );
		}

		public static string ToString(object b)
		{
			if (b==null)
				return "";
			return b.ToString();
		}
		#endregion

		#region conversioni
		/// <summary>
		/// Parsing a intero
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static int ToInt(string data)
		{
			try 
			{
				// Current culture, integer styles only. Any failure, including null, overflow or
				// "1.5", returns 0.
				return int.Parse(data);
			}
			catch 
			{
				return 0;
			}
		}
		/// <summary>
		/// Parsing di un int svuotando gli spazi prima
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static int ToInt(object data)
		{
			if (data == null)
				return 0;
			// Goes through ToString and then int.Parse, so a boxed 3.7 does not round and gives 0.
			return ToInt(data.ToString());
		}
		/// <summary>
		/// Parsing a long
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static long ToLong(string data)
		{
			try 
			{
				return long.Parse(data);
			}
			catch 
			{
				return 0;
			}
		}
		/// <summary>
		/// Parsing di un long svuotando gli spazi prima
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static long ToLong(object data)
		{
			if (data == null)
				return 0;
			return ToLong(data.ToString());
		}
		
		/// <summary>
		/// Parsing di un byte
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static byte ToByte(string data)
		{
			try 
			{
				// Only FormatException is mapped to 0. A null string or an out-of-range value such
				// as "300" throws.
				return byte.Parse(data);
			}
			catch (FormatException)
			{
				return 0;
			}
		}
		/// <summary>
		/// Parsing di short
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static short ToShort(string data)
		{
			try 
			{
				return short.Parse(data);
			}
			catch 
			{
				return 0;
			}
		}
		/// <summary>
		/// Parsing di short svuotando gli spazi iniziali
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static short ToShort(object data)
		{
			if (data == null)
				return 0;
			return ToShort(data.ToString());
		}
		/// <summary>
		/// Parsing di double svuotando gli spazi iniziali
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static double ToDouble(string data)
		{
			try 
			{
				if (string.IsNullOrEmpty(data))
					return 0;
				// Toglie i separatori delle migliaia e sostituisce la virgola decimale se è di formato diverso
				data = data.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, "").Replace(CurrentNumberDecimalSeparator, InvariantNumberDecimalSeparator);
				return double.Parse(data, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				// Only FormatException gives 0. An OverflowException is passed to the caller.
				return 0;
			}
		}
		/// <summary>
		/// Parsing di float
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static float ToFloat(string data)
		{
			try 
			{
				return float.Parse(data);
			}
			catch 
			{
				return 0;
			}
		}
		/// <summary>
		/// Parsing di un decimal svuotando gli spazi iniziali
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static decimal ToDecimal(string data)
		{
			try
			{
				if (String.IsNullOrEmpty(data))
					return 0;
				
				// Sostituisce il separatore decimale del culture corrente con quello di invariant se necessario
				data = data.Replace(CurrentNumberDecimalSeparator, InvariantNumberDecimalSeparator);

				// Se ci sono delle migliaia di separatori elimina quelle
				int separatorNumeci = data.LastIndexOf(InvariantNumberDecimalSeparator);
				// Only the last '.' is kept as the decimal point and the earlier ones are removed
				// as group separators, so "1.234.56" becomes "1234.56". A dot in position 0, as in
				// ".5", is left alone.
				if (separatorNumeci > 0)
					data = data.Substring(0, separatorNumeci).Replace(InvariantNumberDecimalSeparator, "") + InvariantNumberDecimalSeparator + data.Substring(separatorNumeci + 1, data.Length - (separatorNumeci + 1));
				
				// A lone minus sign, which can appear while a value is being typed, counts as zero
				// instead of a format error.
				if (data.Length == 1 && string.Compare(data,"-",false)==0)
				{
					return 0;
				}

				return decimal.Parse(data, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
			catch (FormatException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Parsing di bool
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool ToBool(string data)
		{
			try 
			{
				// "0" and empty text are false. Other numeric text such as "1" is not accepted by
				// bool.Parse and also gives false.
				if (data==null || data=="" || data =="0")
					return false;
				return bool.Parse(data);
			}
			catch 
			{
				return false;
			}
		}
		/// <summary>
		/// Parsing di un datetime senza gestire particolari formati diversi da quelli di cultureinfo
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime ToDate(string data)
		{
			return ToDate(data, DateTime.MinValue);
		}
		/// <summary>
		/// Parsing di un datetime con forzatura <= SqlDatMin 
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime ToDateForSql(string data)
		{
            DateTime ris = ToDate(data, SqlLiterals.SqlDateMin);
            // ToDate returns SqlDateMin on failure, so this branch is taken only when the text
            // parsed to DateTime.MinValue itself. That value is replaced by 1 January 2001.
            if (ris == default(DateTime))
                ris = new DateTime(2001, 1, 1);
            else if (ris < SqlLiterals.SqlDateMin)
                ris = SqlLiterals.SqlDateMin;
			return ris;
		}
		/// <summary>
		/// Parsing di un datetime cercando di interpretare alcuni formati particolari
		/// </summary>
		/// <param name="data"></param>
		/// <param name="minData"></param>
		/// <returns></returns>
		public static DateTime ToDate(string data, DateTime minData)
		{
			try 
			{
				// Eight digits are read as yyyyMMdd when the first four exceed the last four, and
				// otherwise as ddMMyyyy. "20041111" becomes "2004/11/11" (2004 > 1111), and
				// "10112004" becomes "10/11/2004" (1011 < 2004).
				if (data.Length == 8)
				{
					// 20041111
					short firstFourChar = short.Parse(data.Substring(0,4));
					short lastFourChar = short.Parse(data.Substring(4,4));
					// Prima volta : 20041111
					// Poi 10112004
					if (firstFourChar > lastFourChar)
						data = data.Substring(0,4) + "/" + data.Substring(4,2) + "/" + data.Substring(6,2);
					else
						data = data.Substring(0,2) + "/" + data.Substring(2,2) + "/" + data.Substring(4,4);
				}
				else if (data.Length == 6)
				{
					// Six characters are read as yyMMdd and reordered to dd/MM/yy. "041111"
					// becomes "11/11/04".
					data = data.Substring(4,2) + "/" + data.Substring(2,2) + "/" + data.Substring(0,2);
				}
				// Parsed with the current culture, so the reordered dd/MM text depends on that
				// culture's day-month order. null data or any parse failure returns minData.
				return DateTime.Parse(data);
			}
			catch 
			{
				return minData;
			}			
		}


		/// <summary>
		/// Converte l'orario passato come stringa però senza la data, nel formato UxC in datetime
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime ToTimeForSql(string data)
		{
			return ToTime(data,SqlLiterals.SqlDateMin);
		}



		/// <summary>
		/// Riceve un orario nel formato uxc campo orario (/Time)
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static DateTime ToTime(string data)
		{
			return ToTime(data, DateTime.MinValue);
		}
		/// <summary>
		/// Converte l'orario passato come stringa però senza la data, nel formato UxC in datetime tenendo come data il  minDate passato
		/// </summary>
		/// <param name="data"></param>
		/// <param name="minDate"></param>
		/// <returns></returns>
		public static DateTime ToTime(string data, DateTime minDate)
		{
			try 
			{
				short hour = 0;
				short min = 0;
				short sec = 0;
				// Lengths other than 8, 6, 5 and 4 leave hour, minute and second at zero, so they
				// give midnight on minDate's date.
				if (data.Length == 8)
				{
					hour = short.Parse(data.Substring(0,2));
					min = short.Parse(data.Substring(3,2));
					sec = short.Parse(data.Substring(6,2));
				}
				else if (data.Length == 6)
				{
					// "hhmmss": "143005" gives 14:30:05.
					hour = short.Parse(data.Substring(0,2));
					min = short.Parse(data.Substring(2,2));
					sec = short.Parse(data.Substring(4,2));
				}
				else if (data.Length == 5)
				{
					// "hh:mm": the separator at index 2 is skipped whatever character it is, so
					// "14.30" gives 14:30.
					hour = short.Parse(data.Substring(0,2));
					min = short.Parse(data.Substring(3,2));
				}
				else if (data.Length == 4)
				{
					hour = short.Parse(data.Substring(0,2));
					min = short.Parse(data.Substring(2,2));
				}
				// Only the date part of minDate is used. An out-of-range hour or minute, such as
				// "2561", throws and is caught below, returning minDate unchanged.
				return new DateTime(minDate.Year,minDate.Month,minDate.Day,hour,min,sec);
			}
			catch 
			{
				return minDate;
			}
		}
		#region Conversioni TimeSpan
		/// <summary>
		/// Converte un valore dati di tipo centigiorni in timespan fornendo un valore 
		/// di ritorno nel caso in cui il valore dati sia null
		/// </summary>
		/// <param name="value">valore dati da convertire</param>
		/// <param name="defaultValue">Valore da restituire nel caso di valore dati null</param>
		/// <returns></returns>
		public static TimeSpan ToTimeSpanCent(float value, TimeSpan defaultValue)
		{
			try
			{
				// The value is formatted and split on the current decimal separator. The fraction
				// digits are hundredths of an hour converted to minutes: 7.25 gives "25", so 25 *
				// 60 / 100 = 15 minutes and the result is 7h15m.
				string[] val = value.ToString().Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
				int mins = 0;
				if (val.Length == 2)
				{
					// Integer division truncates: 7.33 gives 33 * 60 / 100 = 19 minutes, not 19.8.
					mins = (int.Parse(val[1].PadRight(2, '0')) * 60) / 100; 
				}
				return new TimeSpan(int.Parse(val[0]),mins,0);
			}
			catch (FormatException )
			{
				// A FormatException is passed to the caller, while other failures give
				// defaultValue.
				throw; 
			}
			catch(Exception )
			{ 
				/*
				 * Tiene tutto il resto potrebbe essere anche un'exception del 
				 * tipo index out of range o simili nel momento in cui il dato
				 * è assurdo
				 */
				return defaultValue;
			}
		}
		#endregion
		#region conversione variabili in sql
		/// <summary>
		/// Metodo di uso comune che qualsiasi cosa arrivi in input determina il 
		/// tipo in base a quello applica il metodo corretto di conversione.
		/// An "expression" with a value of null mapping to the "default value" of the DbType (0 for int, or null for string) 
		/// and a Value of DBNull mapping to the DBNull.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static string ToSql(object data)
		{
			return ToSql(data, "''");
		}
		
		public static string ToSql(object data, string nullValue)
		{
			return ToSql(data, nullValue, true);
		}

		/// <summary>
		/// Only C# null maps to nullValue directly. DBNull and unlisted types throw
		/// InvalidCastException, which the catch below also turns into nullValue. This means
		/// nullValue is returned for every failure.
		/// </summary>
		public static string ToSql(object data, string nullValue, bool dateOnly)
		{	 
			
			if (data == null)					
				return nullValue;
			else
			{
				try 
				{
					Type type = data.GetType();
					if (type == typeof(string) || type == typeof(char))
						return ToSql((string)data);
					else if (type == typeof(DateTime))
						return dateOnly ? ToSqlDateOnly((DateTime)data) : ToSql((DateTime)data);
					else if (type == typeof(bool))
						return ToSql((bool)data);
					else if (type == typeof(decimal))
						return ToSql((decimal)data);
					else if (type == typeof(float))
						return ToSql((float)data);
					else if (type == typeof(double))
						return ToSql((double)data);
					else if (type == typeof(int))
						return ToSql((int)data);
					else if (type == typeof(long))
						return ToSql((long)data);
					else if (type == typeof(short))
						return ToSql((short)data);
					else if (type == typeof(byte))
						return ToSql((byte)data);
					else if (type == typeof(ushort))
						return ToSql((ushort)data);
					else if (type == typeof(uint))
						return ToSql((uint)data);
					else if (type == typeof(ulong))
						return ToSql((ulong)data);
					else if (type == typeof(Guid))
						return ToSql((Guid)data);
					else 
						throw new InvalidCastException(string.Format("ToSql: conversione dal tipo {0} non supportata (valore {1}).", 
							type.Name, data));
                }
				catch
				{
					return nullValue;
				} 
			}
		}
        /// <summary>
        /// Prende in input una stringa e la trasforma in una stringa formattata per ottenere
        /// la stessa stringa anche dopo il comando
        /// </summary>
        /// <param name="data">Stringa da trasformare</param>
        /// <returns></returns>
        public static string ToSql(string data)
		{
			if (data == null)
				return SqlLiterals.SQL_NULL;
			// Wraps the text in delimiters and doubles every delimiter inside it, so the text
			// reads back as the same string. null becomes SQL_NULL, not an empty literal.
			return SqlLiterals.SQL_STRING_DELIMITER + data.Replace(SqlLiterals.SQL_STRING_DELIMITER, SqlLiterals.SQL_DOUBLE_STRING_DELIMITER) + SqlLiterals.SQL_STRING_DELIMITER;
		}


        /// <summary>
        /// Prende in input una stringa e la trasforma in una stringa formattata per ottenere
        /// la stessa stringa anche dopo il comando
        /// </summary>
        /// <param name="data">Stringa da trasformare</param>
        /// <param name="NoLiterals"></param>
        /// <returns></returns>
        public static string ToSql(string data , bool NoLiterals )
		{
            if (data == null)
                return SqlLiterals.SQL_NULL;
            // Doubles delimiters but adds none around the text. The caller must supply them, for
            // example when building a LIKE pattern inside an existing literal.
            return data.Replace(SqlLiterals.SQL_STRING_DELIMITER, SqlLiterals.SQL_DOUBLE_STRING_DELIMITER);
		}

        public static string ToSqlDateOnly(DateTime data)
        {
            // Formatted with the invariant culture so the literal does not depend on the machine's
            // date settings.
            return SqlLiterals.SQL_DATETIME_DELIMITER + data.Date.ToString(SqlLiterals.SQL_DATE_FORMAT, DateTimeFormatInfo.InvariantInfo) + SqlLiterals.SQL_DATETIME_DELIMITER;
        }
        /// <summary>
        /// Prende in input un dateTime lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">DateTime da trasformare</param>
        /// <returns></returns>
		public static string ToSql(DateTime data)
		{
			return SqlLiterals.SQL_DATETIME_DELIMITER + data.ToString(SqlLiterals.SQL_DATETIME_FORMAT, DateTimeFormatInfo.InvariantInfo) + SqlLiterals.SQL_DATETIME_DELIMITER;
		}
        /// <summary>
        /// Prende in input un intero lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">intero da trasformare</param>
        /// <returns></returns>
		public static string ToSql(int data)
		{
			// Integers have no decimal or group separator in default formatting, so the current
			// culture is not passed here.
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un long lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">intero da trasformare</param>
        /// <returns></returns>
		public static string ToSql(long data)
		{
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un decimal lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">chat da trasformare</param>
        /// <returns></returns>
		public static string ToSql(decimal data)
		{
			// Invariant culture ensures '.' as the decimal point, so 1.5m is written as "1.5" in
			// any culture.
			return data.ToString(NumberFormatInfo.InvariantInfo);
		}
        /// <summary>
        /// Prende in input un float lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">intero da trasformare</param>
        /// <returns></returns>
		public static string ToSql(float data)
		{
			return data.ToString(NumberFormatInfo.InvariantInfo);
		}
        /// <summary>
        /// Prende in input rn double lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">double da trasformare</param>
        /// <returns></returns>
		public static string ToSql(double data)
		{
			return data.ToString(NumberFormatInfo.InvariantInfo);
		}
        /// <summary>
        /// Prende in input un byte lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">byte da trasformare</param>
        /// <returns></returns>
		public static string ToSql(byte data)
		{
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un ushort lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">ushort da trasformare</param>
        /// <returns></returns>
		public static string ToSql(ushort data)
		{
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un uint lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">uint da trasformare</param>
        /// <returns></returns>
		public static string ToSql(uint data)
		{
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un ulon lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">ulong da trasformare</param>
        /// <returns></returns>
		public static string ToSql(ulong data)
		{
			return data.ToString();
		}
        /// <summary>
        /// Prende in input un bool lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">bool da trasformare</param>
        /// <returns></returns>
		public static string ToSql(bool data)
		{
			return data? SqlLiterals.SQL_BOOL_TRUE : SqlLiterals.SQL_BOOL_FALSE;
		}
        /// <summary>
        /// Prende in input un Gui lo formatta un formato da poter applicare la stessa data dopo
        /// input come sql command
        /// </summary>
        /// <param name="data">Guid da trasformare</param>
        /// <returns></returns>
		public static string ToSql(Guid data)
		{
			// A Guid goes out as a quoted string literal in the default "D" format.
			return ToSql(data.ToString());
		}

		#endregion
		#endregion
		#region Funzioni di check dati
		
		#region check date		
		public static bool IsDate(string data)
		{
			try 
			{
				// Uses the same current-culture rules as DateTime.Parse, without ToDate's special
				// handling of eight- and six-digit text.
				DateTime.Parse(data);
				return true;
			}
			catch 
			{
				return false;
			}
		}
		#endregion
		#region check int e long
		public static bool IsInt(string data)
		{
			try 
			{
				int.Parse(data);
				return true;
			}
			catch 
			{
				return false;
			}
		}


		public static bool IsLong(string data)
		{
			try 
			{
				long.Parse(data);
				return true;
			}
			catch 
			{
				return false;
			}
		}
		#endregion
		#region check decimali
		public static bool IsDouble(string data)
		{
			try 
			{
				double.Parse(data);
				return true;
			}
			catch 
			{
				return false;
			}
		}

		public static bool IsFloat(string data)
		{
			try 
			{
				float.Parse(data);
				return true;
			}
			catch 
			{
				return false;
			}
		}
		#endregion
		#endregion
                
        /// <summary>
        /// Ritorna il separatore decimale corrente
        /// </summary>
        public static string CurrentNumberDecimalSeparator
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
        }
        /// <summary>
        /// Ritorna il separatore decimale invariante
        /// </summary>
        public static string InvariantNumberDecimalSeparator
        {
            get { return CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator; }
        }

        /// <summary>
        /// Decodifica la stringa contenente dati in formato esadecimale in ognuno dei quali è contenuto un carattere.
        /// </summary>
        /// <param name="data">Stringa contenente dati esadecimali</param>
        /// <returns></returns>
        public static byte[] DencodeStringToByteArray(string data)
        {
            // Empty input returns null, while DecodeData throws for the same input. Callers must
            // expect the difference.
            if (string.IsNullOrEmpty(data))
                return null;

            if (data.Length % 2 != 0)
                throw new ArgumentException("Lunghezza stringa non valida: " + data.Length);

            byte[] ba = new byte[data.Length / 2];
            int i = 0;
            for (int j = 0; j < data.Length; j++)
            {
                // Each odd index closes a pair that starts at j - 1, so "0AFF" gives [0x0A, 0xFF].
                // Non-hex pairs throw FormatException from Convert.ToByte.
                if (j % 2 == 1)
                {
                    ba[i] = Convert.ToByte(data.Substring(j - 1, 2), 16);
                    i++;
                }
            }

            return ba;
        }

        public static byte[] DecodeData(string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new ArgumentNullException("data");

            if (data.Length % 2 != 0)
                throw new ArgumentException("Lunghezza data non valida: " + data.Length);

            byte[] ba = new byte[data.Length / 2];

            for (int i = 0; i < ba.Length; i++)
            {
                // Pair i covers characters 2i and 2i+1.
                ba[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
            }
            return ba;
        }

        public static string EncodeData(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            StringBuilder sb = new StringBuilder(data.Length * 2);

            for (int i = 0; i < data.Length; i++)
                sb.AppendFormat("{0:X2}", data[i]);

            return sb.ToString();
        }

        
        public static void SetCreationTimeFile(string path, DateTime creationTime)
        {
            File.SetCreationTime(path, creationTime);
        }

        public static void SetLastWriteTimeFile(string path, DateTime lastWriteTime)
        {
            File.SetLastWriteTime(path, lastWriteTime);
        }
    }
}
