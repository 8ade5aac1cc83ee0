namespace BriraRa.Constants
{
    /// <summary>
    /// How a discount slot merges the discounts found for an article (see ScontiRepository).
    /// </summary>
    public enum GestioneSconti
    {
        Sostitutiva,
        Totale
    }
}
