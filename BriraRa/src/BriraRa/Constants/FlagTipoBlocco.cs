namespace BriraRa.Constants
{
    public class FlagTipoBlocco
    {
        public FlagTipoBlocco()
        {
        }

        #region Constants

        /// <summary>
        /// Single-letter block reason codes stored as FLAG_TIPO_BLOCCO.
        /// </summary>
        public readonly static string FuoriFido = "F";		// FLAG_TIPO_BLOCCO
        public readonly static string Insoluti = "I";		// FLAG_TIPO_BLOCCO
        public readonly static string RDScadute = "R";		// FLAG_TIPO_BLOCCO

        #endregion
    }
}
