/*
 * Two table copy modes; InsertOnly is zero, so it is the default value.
 */
namespace LorleTec.Core.Data
{
	public enum CopyTableModes
	{
		InsertOnly = 0,
		Always = 1
	}

}
