/*
 * Repository for TbCauTra keyed by TbCauTraKey, with no additions to OneRepository.
 */
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class TbCauTraRepository : OneRepository<TbCauTra, TbCauTraKey>
	{
		public TbCauTraRepository(OneStorage storage) : base(storage)
		{ }
	}
}
