/*
 * Holds a named report value with a default and a rule for when it is initialized. The
 * three-argument constructor starts Value at the default, and the default cannot change after
 * construction.
 */
namespace LorleTec.Reports
{
    public class ReportVariabile
    {
        /// <summary>
        /// Names when the variable takes its default value; nothing here acts on the choice, it is
        /// only stored.
        /// </summary>
        public enum InitializationTypes
        {
            Never,       // MAI
            OnStartPrinting, // AllaPrimaStampa
            Always      // Sempre
        }

        /// <summary>
        /// Current value, freely writable; it starts equal to the default unless the four-argument
        /// constructor supplies another.
        /// </summary>
        public object Value;
        private InitializationTypes initializationType;
        private object defaultValue;
        private string name;

        public InitializationTypes InitializationType
        {
            get { return initializationType; }
            set { this.initializationType = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public object DefaultValue
        {
            get { return defaultValue; }
        }
        public ReportVariabile(string name, InitializationTypes initializationType, object defaultValue)
            : this(name, initializationType, defaultValue, defaultValue)
        {

        }
        public ReportVariabile(string name, InitializationTypes initializationType, object defaultValue, object value)
        {
            this.name = name;
            this.initializationType = initializationType;
            this.Value = value;
            this.defaultValue = defaultValue;
        }
    }
}
