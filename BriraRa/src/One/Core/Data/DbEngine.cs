namespace One.Core.Data
{
    /// <summary>
    /// Names the database engines a local storage may be built on.
    /// </summary>
    public enum DbEngine
    {
        SqlCE,
        SQLite,
        SqlServer,
        /// <summary>
        /// Other names under which the code refers to SQLite.
        /// </summary>
        Sqlite = SQLite,
        LiteDB = SQLite
    }
}
