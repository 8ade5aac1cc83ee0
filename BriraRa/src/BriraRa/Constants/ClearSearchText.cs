namespace BriraRa.Constants
{
    /// <summary>
    /// When the catalogue's search text is cleared after an article is added: as the search
    /// decides, always or never.
    /// </summary>
    public enum ClearSearchText
    {
        Auto,
        Sempre,
        Mai
    }
}
