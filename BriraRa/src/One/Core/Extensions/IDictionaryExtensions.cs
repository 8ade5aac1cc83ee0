/*
 * Helpers for string dictionaries. The lookups return a fallback instead of throwing on a missing
 * key, and ParseXml copies the content of named XML elements into the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace One.Core.Extensions
{
    public static class IDictionaryExtensions
    {
        public static string GetValueOrDefault(this IDictionary<string, string> dictionary, string key)
        {
            // A missing key gives an empty string.
            return dictionary.GetValueOrDefault(key, "");
        }

        public static string GetValueOrDefault(this IDictionary<string, string> dictionary, string key, string defaultValue)
        {
            string result;
            // Only a missing key gives defaultValue; a key that is present but stored with null
            // returns null.
            if (!dictionary.TryGetValue(key, out result))
                return defaultValue;
            else
                return result;
        }

        /// <summary>
        /// The same for a Dictionary, which would otherwise match the framework's
        /// IReadOnlyDictionary extension as well.
        /// </summary>
        public static string GetValueOrDefault(this Dictionary<string, string> dictionary, string key, string defaultValue)
        {
            return ((IDictionary<string, string>)dictionary).GetValueOrDefault(key, defaultValue);
        }

        public static void ParseXml(this IDictionary<string, string> dictionary, string xml, params string[] keyToExtract)
        {
            XDocument doc = XDocument.Parse(xml);

            foreach (var key in keyToExtract)
            {
                // Takes the first element with that local name anywhere in the document, at any
                // depth. Later elements with the same name are ignored.
                var element = doc.Descendants(key).FirstOrDefault();

                // Keys earlier in the list have already been added when this throws.
                if (element == null)
                    throw new ArgumentException(string.Format("Formattazione xml non corretta: chiave '{0}' mancante", key));

                // Stores the raw inner XML rather than decoded text: <a>x<b/></a> gives "x<b />".
                // Add throws if the key is already in the dictionary.
                dictionary.Add(key, string.Concat(element.Nodes()));
            }
        }
    }
}
