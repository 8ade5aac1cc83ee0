namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The document browser lists one line per document or the rows grouped by document; the
    /// value is kept in UserPreferences.DocumentBrowserLastLayout.
    /// </summary>
    public enum DocumentBrowserLayout
    {
        DocumentHeaders = 0,
        DocumentRows = 1
    }

    /// <summary>
    /// Where the preview of the selected document stands: below the list or beside it.
    /// </summary>
    public enum DocumentBrowserPreviewLayout
    {
        Rows = 0,
        Columns = 1
    }
}
