using System;

namespace LorleTec.Reports.Exceptions
{
    /// <summary>
    /// A field whose properties could not be loaded from the template.
    /// </summary>
    public class FieldLoadException : Exception
    {
        public Field Field { get; private set; }

        public FieldLoadException(string message, Field field, Exception innerException)
            : base(string.Format("{0} '{1}'", message, field?.Name), innerException)
        {
            Field = field;
        }
    }
}
