/*
 * Holds the area, CodAz, device and scope values that identify a set of options. Only Area can be
 * reassigned, and only inside the assembly.
 */
namespace One.Options
{
    public class OptionsScope
    {
        public short CodAz { get; private set; }
        public string Ambito { get; private set; }
        public string Dispositivo { get; private set; }
        public string Area { get; internal set; }

        public OptionsScope(string area, short codAz, string dispositivo, string ambito)
        {
            CodAz = codAz;
            Dispositivo = dispositivo;
            Ambito = ambito;
            Area = area;
        }

        /// <summary>
        /// Empty is one shared instance, so an internal change to its Area is seen by every holder
        /// of Empty.
        /// </summary>
        public static readonly OptionsScope Empty = new OptionsScope("", 0, "", "");
    }
}
