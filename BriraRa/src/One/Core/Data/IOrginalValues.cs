/*
 * Two small contracts: one exposes an entity's original value and is covariant in TEntity; the
 * other holds a nullable sync date and a sync status.
 */
namespace One.Core.Data
{
    public interface IOriginalValues<out TEntity> where TEntity : Entity
    {
        TEntity OriginalValue { get; }
    }

    public interface ISyncableEntity
    {
        System.DateTime? SynData { get; set; }

        SyncRecordStatus SynRec { get; set; }
    }

}
