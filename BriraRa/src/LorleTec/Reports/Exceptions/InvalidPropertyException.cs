using System;

namespace LorleTec.Reports.Exceptions
{
    /// <summary>
    /// A template element or attribute that is missing or not valid.
    /// </summary>
    public class InvalidPropertyException : Exception
    {
        public string PropertyName { get; private set; }

        public InvalidPropertyException(string propertyName)
            : base(string.Format("Proprietà '{0}' mancante o non valida", propertyName))
        {
            PropertyName = propertyName;
        }
    }
}
