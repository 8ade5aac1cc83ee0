using System.Xml.Linq;

namespace LorleTec.Reports
{
    /// <summary>
    /// An object loaded from its element of the template.
    /// </summary>
    public interface IPersistable
    {
        void Load(XElement node);
    }
}
