namespace BriraRa.Constants
{
    /// <summary>
    /// What the cart badge of the catalogue shows (UserPreferences.ProductCatalogBadgeInfo); a
    /// double tap on the catalogue toolbar moves to the next value and wraps after the last.
    /// </summary>
    public enum TipiProductCatalogBadgeInfo
    {
        NumeroRighe = 0,
        TotaleQta = 1,
        TotaleDocumento = 2
    }
}
