/*
 * Repository for TbVett keyed by TbVettKey, with no additions to OneRepository.
 */
using One.Repositories;
using BriraRa.Entities;

namespace BriraRa.Repositories
{
	public class TbVettRepository : OneRepository<TbVett, TbVettKey>
	{
		public TbVettRepository(OneStorage storage) : base(storage)
		{ }
	}
}
