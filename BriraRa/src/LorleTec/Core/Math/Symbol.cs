using System;

namespace LorleTec.Core.Math {
    /// <summary>
    /// This is a value type, so copies do not share changes. m_value holds numeric data, and
    /// isStringValue marks symbols whose data is not numeric.
    /// </summary>
    public struct Symbol {
        /// <summary>
        /// The identifier for this symbol.
        /// </summary>
        public string m_name;
        /// <summary>
        /// The value associated with this symbol.
        /// </summary>
        public double m_value;
        /// <summary>
        /// The type of the data for this symbol.
        /// </summary>
        public Type m_type;
        /// <summary>
        /// Whether this symbol represents a string. 
        /// </summary>
        public bool isStringValue;

        /// <summary>
        /// Only the name is returned, so two symbols with different values print the same.
        /// </summary>
        public override string ToString() {
            return m_name;
        }
    }
}
