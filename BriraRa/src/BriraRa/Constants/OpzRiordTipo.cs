namespace BriraRa.Constants
{
    /// <summary>
    /// Kind of reordering proposal.
    /// </summary>
    public enum OpzRiordTipo
    {
        Disabilitato
    }
}
