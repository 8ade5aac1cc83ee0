using System.Collections.Generic;
using System.Linq;

namespace LorleTec.Core.Utils
{
    /// <summary>
    /// The barcode parser of the app: the definitions read from the company's data and the result
    /// of the last barcode parsed.
    /// </summary>
    public static class Barcode
    {
        public static CodeDefinitions Codes { get; } = new CodeDefinitions();

        public static void Initialize(List<CodeDefinition> definitions)
        {
            Codes.Definitions = definitions;
        }

        public static int CountChar(string text, char c)
        {
            return text.Count(x => x == c);
        }
    }
}
