using System;
using System.Data;

namespace One.Core.Data
{
    /// <summary>
    /// What loading rows of one reader into entities of one type needs: the metadata and the
    /// reader's column of each mapped field, worked out once on the first row.
    /// </summary>
    public class LoadEntityContext
    {
        public EntityMetadata Metadata { get; private set; }
        public IDataReader Reader { get; private set; }
        public int[] Ordinals { get; private set; }

        public LoadEntityContext(Type entityType, IDataReader reader) : this(entityType, reader, null)
        {
        }

        public LoadEntityContext(Type entityType, IDataReader reader, EntityMetadata metadata)
        {
            Metadata = metadata ?? EntityMetadata.GetMetadata(entityType);
            Reader = reader;
            Ordinals = Metadata.GetOrdinals(reader);
        }
    }
}
