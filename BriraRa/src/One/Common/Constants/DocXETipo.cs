namespace One.Common.Constants
{
    /// <summary>
    /// Kind of the XE document that the server makes (its number is sent): load or unload of the van.
    /// </summary>
    public enum DocXETipo
    {
        Carico,
        Scarico
    }
}
