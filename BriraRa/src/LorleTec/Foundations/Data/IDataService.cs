using System.Threading;
using System.Threading.Tasks;

namespace LorleTec.Foundations.Data
{
    /// <summary>
    /// Marks a data service, whatever its entity type.
    /// </summary>
    public interface IDataService
    {
    }

    public interface IDataService<TEntity> : IReadOnlyDataService<TEntity>
    {
        /// <summary>
        /// Inserisce nel DB l'entità passata
        /// </summary>
        Task<bool> Create(TEntity entity, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Aggiorna nel database l'entità passata
        /// </summary>
        Task<bool> Update(TEntity entity, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Cancella dal database l'entità passata
        /// </summary>
        Task<bool> Delete(TEntity entity, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Nuova istanza di modello con campi popolati "logicamente"
        /// </summary>
        Task<TEntity> New(CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IDataService<TEntity, TEntityKey> : IDataService<TEntity>, IReadOnlyDataService<TEntity, TEntityKey>
    {
        Task<TEntity> New(TEntityKey templateKey, CancellationToken cancellationToken = default(CancellationToken));
    }
}
