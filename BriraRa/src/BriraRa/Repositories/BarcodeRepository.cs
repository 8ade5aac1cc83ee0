/*
 * Looks up the article code linked to a barcode within a company, on top of the generic keyed
 * repository for Barcode rows.
 */
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class BarcodeRepository : OneRepository<Barcode, BarcodeKey>
	{
		public BarcodeRepository(OneStorage storage) : base(storage)
		{
		}

		public string GetCodArt(BarcodeKey key)
		{
			// LIMIT 1 keeps the scalar to a single row even if several rows share the company and
			// code.
			using (var cmd = storage.CreateCommand("SELECT CodArt FROM Barcode WHERE Az = @p0 AND Code = @p1 LIMIT 1", key.Az, key.Cod))
			{
				return storage.ExecuteScalar<string>(cmd);
			}
		}
	}
}
