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
        All = PrimaryKey | Data | Metadata,
        /// <summary>
        /// The key and the data, as a copy that stands for the same record.
        /// </summary>
        AllProperties = PrimaryKey | Data,
        /// <summary>
        /// The key, the data and the stored state (Exists): a working copy of the same record.
        /// </summary>
        Field = PrimaryKey | Data | Metadata,
        /// <summary>
        /// The data only, leaving the target's key as it is.
        /// </summary>
        DataProperties = Data,
        Selected = Data,
        DiffKeyOnly = Data,
        CreateNewInstancesForSubEntitiesCollections = Data,
        DoNotCopyIdentity = Data,
        DoNotCopyBlobAndImageProperties = Data,
        /// <summary>
        /// Everything, as a full copy of the source.
        /// </summary>
        FullCopy = All,
        Cloned = All
    }
}
