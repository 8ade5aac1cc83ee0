/*
 * Byte-sized sync states; the last three members alias Inserted, Updated and Deleted.
 */
namespace One.Core.Data
{
	public enum SyncRecordStatus : byte
	{
		Unchanged = 0
		, Inserted = 1
		, Updated = 2
		, Deleted = 3
		, NuovoRecord = Inserted
		, RecordModificato = Updated
		, RecordCancellato = Deleted
	}

}
