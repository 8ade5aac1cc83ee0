namespace One.Core.Data
{
    /// <summary>
    /// Names the database engines a local storage may be built on.
    /// </summary>
    public enum DbEngine
    {
        SqlCE,
        SQLite
    }
}
