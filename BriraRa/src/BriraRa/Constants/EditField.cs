namespace BriraRa.Constants
{
    /// <summary>
    /// Whether a field may be edited: not at all, freely, or only upwards (Maggiorazione, e.g. a
    /// promotion price that may only be raised).
    /// </summary>
    public enum EditField
    {
        Disabilitata,
        Abilitata,
        Maggiorazione,
        None = Disabilitata,
        NoEdit = Disabilitata,
        Divieto = Disabilitata
    }
}
