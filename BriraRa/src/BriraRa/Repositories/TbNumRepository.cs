/*
 * Repository for TbNum keyed by TbNumKey, with no additions to OneRepository.
 */
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class TbNumRepository : OneRepository<TbNum, TbNumKey>
	{
		public TbNumRepository(OneStorage storage) : base(storage)
		{ }
	}
}
