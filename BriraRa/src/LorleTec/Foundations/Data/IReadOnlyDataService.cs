using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace LorleTec.Foundations.Data
{
    /// <summary>
    /// Read-only query contract. The overloads taking a CancellationToken put it first because a
    /// params array must be the last parameter. Count(QueryDefinition) and GetAll(QueryDefinition)
    /// take no token argument, so the token travels in QueryDefinition.CancellationToken, which
    /// defaults to None. In the overloads with a where condition, fetchRelations or ordersBy, the
    /// params array may be empty. fetchRelations holds expressions, usually from
    /// QueryDefinitionExtensions.Fetch, naming related objects to load with each record.
    /// </summary>
    public interface IReadOnlyDataService<TEntity> : IDataService
    {
        /// <summary>
        /// Ottiene il numero di record incontrati
        /// </summary>
        Task<int> Count(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Ottiene il numero di record della condizione richiesta
        /// </summary>
        Task<int> Count(Expression<Func<TEntity, bool>> where, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Ottiene il numero di record della QueryDefinition richiesta
        /// </summary>
        Task<int> Count(QueryDefinition<TEntity> query);

        /// <summary>
        /// Ottiene tutti i record incontrati
        /// </summary>
        Task<IList<TEntity>> GetAll(params Expression[] fetchRelations);

        /// <summary>
        /// Ottiene tutti i record incontrati
        /// </summary>
        Task<IList<TEntity>> GetAll(CancellationToken cancellationToken, params Expression[] fetchRelations);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata
        /// </summary>
        Task<IList<TEntity>> GetAll(Expression<Func<TEntity, bool>> where, params Expression[] fetchRelations);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata
        /// </summary>
        Task<IList<TEntity>> GetAll(CancellationToken cancellationToken, Expression<Func<TEntity, bool>> where, params Expression[] fetchRelations);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto
        /// </summary>
        Task<IList<TEntity>> GetAll(Expression<Func<TEntity, bool>> where, OrderByInfo orderBy, params OrderByInfo[] thenOrderBy);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto
        /// </summary>
        Task<IList<TEntity>> GetAll(CancellationToken cancellationToken, Expression<Func<TEntity, bool>> where, OrderByInfo orderBy, params OrderByInfo[] thenOrderBy);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto
        /// </summary>
        Task<IList<TEntity>> GetAll(Expression<Func<TEntity, bool>> where, Expression[] fetchRelations, params OrderByInfo[] ordersBy);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto
        /// </summary>
        Task<IList<TEntity>> GetAll(CancellationToken cancellationToken, Expression<Func<TEntity, bool>> where, Expression[] fetchRelations, params OrderByInfo[] ordersBy);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto, partendo da un determinato record e fino ad un determinato numero di record
        /// </summary>
        Task<IList<TEntity>> GetAll(Expression<Func<TEntity, bool>> where, Expression[] fetchRelations, int skip, int take, params OrderByInfo[] ordersBy);

        /// <summary>
        /// Ottiene tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto, partendo da un determinato record e fino ad un determinato numero di record
        /// </summary>
        Task<IList<TEntity>> GetAll(CancellationToken cancellationToken, Expression<Func<TEntity, bool>> where, Expression[] fetchRelations, int skip, int take, params OrderByInfo[] ordersBy);

        /// <summary>
        /// Restituisce tutti i record incontrati dove la condizione è verificata, con l\'ordinamento richiesto, partendo da un determinato record e fino ad un determinato numero di record
        /// </summary>
        Task<IList<TEntity>> GetAll(QueryDefinition<TEntity> query);
    }

    /// <summary>
    /// Adds lookup by key to the read-only contract. TEntityKey is unconstrained, so any key type
    /// is allowed. What Get returns when no record has that key is left to the implementation.
    /// </summary>
    public interface IReadOnlyDataService<TEntity, TEntityKey> : IReadOnlyDataService<TEntity>
    {
        /// <summary>
        /// Ottiene il modello identificato da quella chiave
        /// </summary>
        Task<TEntity> Get(TEntityKey key, CancellationToken cancellationToken = default(CancellationToken));
    }
}
