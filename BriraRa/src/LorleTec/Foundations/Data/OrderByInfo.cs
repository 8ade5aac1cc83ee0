namespace LorleTec.Foundations.Data
{
    /// <summary>
    /// Informazioni per l'ordinamento
    /// </summary>
    public class OrderByInfo
    {
        /// <summary>
        /// Proprietà di ordinamento
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// True per ordine discendente, false per ascendente
        /// </summary>
        public bool Descending { get; set; }

        /// <summary>
        /// Ascending unless descending is true.
        /// </summary>
        public static OrderByInfo Create(string fieldName, bool descending = false)
        {
            return new OrderByInfo { FieldName = fieldName, Descending = descending };
        }
    }
}
