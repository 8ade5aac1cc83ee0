/*
 * Publication metadata for this sync variant, reporting schema version 27 from construction on.
 */
namespace LorleTec.Sync.One
{
    public class PublicationMetadata : LorleTec.Sync.Common.PublicationMetadata
    {
        public override int SchemaVer { get; protected set; }

        public PublicationMetadata()
        {
            this.SchemaVer = 27;
        }

    }

}
