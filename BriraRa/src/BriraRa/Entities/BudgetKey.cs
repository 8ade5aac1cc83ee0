namespace BriraRa.Entities
{
    /// <summary>
    /// Key class for budget entity
    /// </summary>
    public class BudgetKey
    {
        /// <summary>
        /// Initializes a new instance of the BudgetKey class
        /// </summary>
        public BudgetKey()
        {
        }
    }
}
