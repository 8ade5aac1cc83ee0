namespace BriraRa.Entities
{
    /// <summary>
    /// Key class for Article entity
    /// </summary>
    public class ArticoloKey : One.Core.Data.CompositeKeyAzCodAsString
    {
        /// <summary>
        /// Constructor with empty arguments
        /// </summary>
        public ArticoloKey() : this(0, "") { }

        /// <summary>
        /// Constructor with specific arguments
        /// </summary>
        /// <param name="az">Company code</param>
        /// <param name="cod">Article code</param>
        public ArticoloKey(short az, string cod) : base(az, cod) { }


        /// <summary>
        /// Empty Key Instance
        /// </summary>
        public static readonly ArticoloKey Empty = new ArticoloKey();

    }
}
