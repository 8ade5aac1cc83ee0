namespace BriraRa.Data
{
    /// <summary>
    /// Global options read where SQL is built.
    /// </summary>
    public static class OptionGlobal
    {
        /// <summary>
        /// Number of decimals of quantities.
        /// </summary>
        public static int ReadDecQta()
        {
            return Application.Current.Options.NrDecQta;
        }
    }
}
