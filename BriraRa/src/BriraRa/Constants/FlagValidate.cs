namespace BriraRa.Constants
{
    /// <summary>
    /// Outcome of a check on a customer or an article: valid, valid with a warning, or blocking.
    /// </summary>
    public enum FlagValidate
    {
        Valido,
        NonValido,
        Bloccante
    }
}
