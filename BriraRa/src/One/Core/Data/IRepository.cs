/*
 * Repository contracts for listing, creating, updating and deleting entities, where Update and
 * Delete return an int, plus a keyed variant adding a read by id.
 */
using System.Collections.Generic;

namespace One.Core.Data
{

    public interface IRepository<TEntity>
    {

        IEnumerable<TEntity> GetAll();

        void Create(TEntity entity);

        int Update(TEntity entity);

        int Delete(TEntity entity);

    }

    public interface IRepository<TEntity, TKey> : IRepository<TEntity>
    {

        TEntity Read(TKey id);

    }
   
}
