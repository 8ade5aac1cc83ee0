/*
 * Maps a derived class's option properties to rows by reflection. The constructor keeps each
 * property's starting value as its fallback default. Read picks the best-fitting row for each
 * option, turns its text into the property's type and sets the value through the setter. The
 * setters then call WriteValue, which updates the row of WriteScope or creates a new one. Values
 * are stored as invariant-culture text by ToText and parsed back by FromText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using One.Common.Entities;
using One.Repositories;
using BriraRa.Repositories;

namespace One.Options
{
    /// <summary>
    /// A set of options kept in the Opzioni table: each property marked [Option] is the row named
    /// KeyName + "." + the attribute's KeyName, of family Fam. Read loads the rows that fit Scope
    /// (the most specific one wins; none gives the option's default); WriteValue stores the value of
    /// a property at WriteScope.
    /// </summary>
    public abstract class OptionsBase
    {
        /// <summary>
        /// True only while Read sets the properties. It makes WriteValue return false, so values
        /// being loaded are not written back.
        /// </summary>
        private bool reading;
        /// <summary>
        /// The values the option properties held when constructed. DefaultOf uses them when the
        /// attribute gives no DefaultValue.
        /// </summary>
        private readonly Dictionary<PropertyInfo, object> initialValues = new Dictionary<PropertyInfo, object>();

        protected OptionsBase(OneStorage storage)
        {
            Storage = storage;
            // The derived field initialisers have run already: these are the values before any Read.
            foreach (var property in OptionProperties)
                initialValues[property] = property.GetValue(this);
        }

        public OneStorage Storage { get; set; }

        public abstract string KeyName { get; }

        public abstract string Fam { get; }

        /// <summary>
        /// A null scope is read and written as OptionsScope.Empty.
        /// </summary>
        public virtual OptionsScope Scope { get; set; }

        /// <summary>
        /// Override this to store at a different level than the one Read loads from.
        /// </summary>
        protected virtual OptionsScope WriteScope => Scope;

        /// <summary>
        /// Only public instance properties with both a getter and a setter and an [Option]
        /// attribute count. The reflection runs again on every use.
        /// </summary>
        private IEnumerable<PropertyInfo> OptionProperties =>
            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.CanRead && property.CanWrite && property.GetCustomAttribute<OptionAttribute>() != null);

        /// <summary>
        /// Sets every option from the rows of its scope; the setters' writes are skipped meanwhile.
        /// </summary>
        public virtual void Read()
        {
            // Without storage every value stays as it is, and defaults are not applied.
            if (Storage == null)
                return;
            var readScope = Scope ?? OptionsScope.Empty;
            // A row is kept when its Area, Dispositivo and Username are each empty or equal to the
            // scope's values. The username is compared with the storage's login.
            var rows = new OpzioniRepository(Storage).GetAll(readScope.CodAz, Fam, KeyName, readScope.Ambito)
                .Where(row => Fits(row.Area, readScope.Area) && Fits(row.Dispositivo, readScope.Dispositivo) && Fits(row.Username, Storage.LoginUsername))
                .ToList();
            // The finally block clears the flag even if a setter throws.
            reading = true;
            try
            {
                foreach (var property in OptionProperties)
                {
                    var attribute = property.GetCustomAttribute<OptionAttribute>();
                    var name = KeyName + "." + attribute.KeyName;
                    // Names are compared ignoring case, and the highest Specificity wins. On a
                    // tie, the first row in the repository's order wins, because OrderByDescending
                    // is stable.
                    var row = rows.Where(r => string.Equals(r.Nome, name, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(Specificity).FirstOrDefault();
                    object value = DefaultOf(property);
                    if (row != null)
                    {
                        // Text that can't be converted, such as "abc" for an int or an unknown
                        // enum name, leaves the default in place.
                        try
                        {
                            value = FromText(row.Val, property.PropertyType);
                        }
                        catch (FormatException)
                        {
                        }
                        catch (OverflowException)
                        {
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                    property.SetValue(this, value);
                }
            }
            finally
            {
                reading = false;
            }
        }

        /// <summary>
        /// Gives every option its default again, and stores it.
        /// </summary>
        public virtual void ResetValues()
        {
            // Setters run with reading false, so they store. A setter that writes only on change,
            // like OneOptions', stores nothing for a property already at its default.
            foreach (var property in OptionProperties)
                property.SetValue(this, DefaultOf(property));
        }

        private object DefaultOf(PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<OptionAttribute>();
            // For example, DefaultValue = 2 on an int property comes back as 2 unchanged through
            // ConvertTo.
            return attribute.IsDefaultValueSpecified ? ConvertTo(attribute.DefaultValue, property.PropertyType) : initialValues[property];
        }

        /// <summary>
        /// Stores the value of the option of the property propertyName; false when nothing was stored (while
        /// reading, or with no storage or no Opzioni table).
        /// </summary>
        protected virtual bool WriteValue(object value, [CallerMemberName] string propertyName = null)
        {
            // Nothing is stored while reading, without storage, or when the Opzioni table is
            // missing.
            if (reading || Storage == null || !Storage.ExistsTable("Opzioni"))
                return false;
            var writeScope = WriteScope ?? OptionsScope.Empty;
            // propertyName must name a public property carrying [Option]. Called from a setter,
            // CallerMemberName supplies that property's name.
            var name = KeyName + "." + GetType().GetProperty(propertyName).GetCustomAttribute<OptionAttribute>().KeyName;
            var repository = new OpzioniRepository(Storage);
            // Rows are looked up and created with an empty username, so writes go to the level of
            // no particular user. An id of 0 means no such row exists.
            var id = repository.GetId(writeScope.CodAz, Fam, "", writeScope.Area, writeScope.Dispositivo, writeScope.Ambito, name);
            if (id != 0)
            {
                var row = repository.Read(id);
                row.Val = ToText(value);
                repository.Update(row);
            }
            else
            {
                var row = new Opzione(NewId())
                {
                    Fam = Fam,
                    Nome = name,
                    Area = writeScope.Area,
                    Azienda = writeScope.CodAz,
                    Dispositivo = writeScope.Dispositivo,
                    Username = "",
                    Ambito = writeScope.Ambito,
                    Val = ToText(value),
                };
                repository.Create(row);
            }
            return true;
        }

        /// <summary>
        /// An empty row value fits every scope, and a null scope value counts as "". For example, a
        /// row Area of "A1" fits a scope Area of "a1", but not "B2".
        /// </summary>
        private static bool Fits(string rowValue, string scopeValue)
        {
            return string.IsNullOrEmpty(rowValue) || string.Equals(rowValue, scopeValue ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The weights are powers of two, so each field outweighs all lesser ones together. A row
        /// with only Username (16) beats one with Ambito, Dispositivo, Area and Azienda (15).
        /// </summary>
        private static int Specificity(Opzione row)
        {
            return (string.IsNullOrEmpty(row.Username) ? 0 : 16)
                + (string.IsNullOrEmpty(row.Ambito) ? 0 : 8)
                + (string.IsNullOrEmpty(row.Dispositivo) ? 0 : 4)
                + (string.IsNullOrEmpty(row.Area) ? 0 : 2)
                + (row.Azienda == 0 ? 0 : 1);
        }

        /// <summary>
        /// Ids of the rows made on the device: random, so that they don't meet the server's.
        /// </summary>
        private static long NewId()
        {
            // Clearing the sign bit keeps the id between 0 and long.MaxValue.
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
        }

        /// <summary>
        /// Invariant culture keeps 1.5 as "1.5" even under an Italian culture. Enums are stored as
        /// their number, and dates without a time zone.
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool b:
                    return b ? "true" : "false";
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case DateTime d:
                    return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Booleans accept several spellings, and empty text is false. Enums accept a number or a
        /// name in any case. For other types commas become dots first, so "1,5" reads as 1.5m for a
        /// decimal.
        /// </summary>
        private static object FromText(string text, Type type)
        {
            text = text ?? "";
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
            {
                switch (text.Trim().ToLowerInvariant())
                {
                    case "true": case "1": case "s": case "si": case "y": case "yes": return true;
                    case "false": case "0": case "n": case "no": case "": return false;
                    default: throw new FormatException(text);
                }
            }
            if (type.IsEnum)
                return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? Enum.ToObject(type, number) : Enum.Parse(type, text, true);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            return Convert.ChangeType(text.Replace(',', '.'), type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts an attribute's DefaultValue. A value already of the right type comes back as
        /// is, a string is parsed by FromText, and any other value goes through ChangeType, so an
        /// int 2 becomes 2m for a decimal.
        /// </summary>
        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return value is string text ? FromText(text, type) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
