using One.Common.Entities;
using One.Core;
using One.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// budget
    /// </summary>
    public class Budget : OneEntity
    {
        /// <summary>
        /// Initializes a new instance of the Budget class
        /// </summary>
        public Budget()
        {
            // The key holds no fields, so every Budget gets a new, empty key object.
            Key = new BudgetKey();
        }

        /// <summary>
        /// Key Class
        /// </summary>
        public BudgetKey Key { get; protected set; }
    }
}
