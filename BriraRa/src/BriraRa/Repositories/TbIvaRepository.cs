/*
 * Repository for TbIva keyed by TbIvaKey, with no additions to OneRepository.
 */
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class TbIvaRepository : OneRepository<TbIva, TbIvaKey>
	{
		public TbIvaRepository(OneStorage storage) : base(storage)
		{ }
	}
}
