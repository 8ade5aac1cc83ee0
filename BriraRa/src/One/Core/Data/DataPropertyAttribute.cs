using System;

namespace One.Core.Data
{
    /// <summary>
    /// Representa il mapping tra una proprietà di una entity e il corrispondente valore nella tabella 
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataPropertyAttribute : DataDefinitionAttribute
    {
        /// <summary>
        /// Nome della colonna della tabella cui mappa questa propriètà
        /// </summary>
        public string FieldName { get; set; }

	    /// <summary>
	    /// Marks the column that holds the company key; the builder records at most one such key
	    /// property per entity.
	    /// </summary>
	    public bool IsCompanyField { get; set; }

		/// <summary>
		/// Rappresenta la versione dello schema nella quale questa proprietà è stata aggiunta
		/// </summary>
		public int FromSchemaVersion { get; set; }

        /// <summary>
        /// Parameterless form leaves FieldName null, so the mapping falls back to the property
        /// name.
        /// </summary>
        public DataPropertyAttribute() { }

        public DataPropertyAttribute(string fieldName)
        {
            FieldName = fieldName;
        }
    }
}
