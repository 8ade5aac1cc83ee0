/*
 * Repository for TbNume keyed by TbNumeKey, with no additions to OneRepository.
 */
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class TbNumeRepository : OneRepository<TbNume, TbNumeKey>
	{
		public TbNumeRepository(OneStorage storage) : base(storage)
		{ }
	}
}
