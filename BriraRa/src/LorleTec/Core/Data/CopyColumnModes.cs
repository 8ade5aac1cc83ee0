/*
 * Lists when a column's value is copied; Always (3) equals InsertOnly (1) combined bitwise with
 * UpdateOnly (2).
 */
namespace LorleTec.Core.Data
{
	public enum CopyColumnModes
	{
		Never = 0,
		InsertOnly = 1,
		UpdateOnly = 2,
		Always = 3
	}

}
