namespace BriraRa.Constants
{
    /// <summary>
    /// Kind of reordering proposal; only the disabled state is named by the code.
    /// </summary>
    public enum OpzRiordTipo
    {
        Disabilitato
    }
}
