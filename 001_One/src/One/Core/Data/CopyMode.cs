namespace One.Core.Data
{
    /// <summary>
    /// Defines how the data should be copied.
    /// </summary>
    [System.Flags]
    public enum CopyMode
    {
        /// <summary>
        /// Copy PK in any case.
        /// </summary>
        PrimaryKey = 0x0001,
        /// <summary>
        /// Copy the data.
        /// </summary>
        Data = 0x0002,
        /// <summary>
        /// Copy the metadata.
        /// </summary>
        Metadata = 0x0004,
        /// <summary>
        /// Copy the data and metadata.
        /// </summary>
        All = PrimaryKey | Data | Metadata
    }
}
