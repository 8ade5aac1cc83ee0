using System.Security;
using System.Xml;

namespace LorleTec.Core
{
    /// <summary>
    /// XML helpers of the sync actions: text escaped for an element, and the text of a child node.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// The text with the XML special characters escaped ("a &lt; b" for "a < b").
        /// </summary>
        public static string EscapeString(this string text)
        {
            return SecurityElement.Escape(text);
        }

        /// <summary>
        /// The inner text of the node that the path selects, "" when there is none.
        /// </summary>
        public static string ReadInnerText(this XmlNode node, string path)
        {
            return node.SelectSingleNode(path)?.InnerText ?? "";
        }
    }
}
