/*
 * Holds string helpers. One runs a string through every registered tag provider in turn. The other
 * reads simple <tag>value</tag> pairs into a dictionary with a small character-by-character state
 * machine.
 */
using System.Collections.Generic;
using One.Core;

namespace LorleTec.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// List of the string tags providers.
        /// </summary>
        public static List<IStringTagsProvider> StringTagsProviders = new List<IStringTagsProvider>();

        public static string SubstituteStandardTags(this string data)
        {
            // Null and empty input come back as they are, so providers never see them.
            if (string.IsNullOrEmpty(data))
                return data;

            foreach (var pr in StringExtensions.StringTagsProviders)
            {
                // Providers run in list order, each one getting the previous one's output, so the
                // order in StringTagsProviders matters.
                data = pr.SubstituteTags(data);
            }

            return data;
        }

        private static Dictionary<string, string> ParseXmlTags(this string xmlString)
        {
            Dictionary<string, string> dData = new Dictionary<string, string>();

            // nParsePos is 0 while reading a tag name, 1 while reading its value, and 2 inside the
            // closing tag, whose characters are ignored.
            int nParsePos = 0;
            var Tag = "";
            string Value = "";
            foreach (var ch in xmlString)
            {
                switch (ch)
                {
                    case '<':
                        {
                            if (nParsePos == 0)
                            {
                                Tag = "";
                                Value = "";
                            }
                            else if (nParsePos == 1)
                            {
                                nParsePos = 2;
                            }


                        }
                        break;
                    case '>':
                        {
                            if (nParsePos == 0)
                            {
                                nParsePos = 1;
                            }
                            else if (nParsePos == 2)
                            {
                                nParsePos = 0;
                                // Trace of "<a>1</a>": 'a' builds Tag, '>' moves to 1, '1' builds
                                // Value, '<' moves to 2, "/a" is skipped, and '>' stores a=1. A
                                // repeated tag makes Add throw.
                                dData.Add(Tag, Value);
                            }
                        }
                        break;
                    default:
                        {
                            if (nParsePos == 0)
                            {
                                Tag += ch.ToString();
                            }
                            else if (nParsePos == 1)
                            {
                                Value += ch.ToString();
                            }
                        }
                        break;
                }
            }

            return dData;
        }
    }
}
