/*
 * Defines the entity error hierarchy: a base that carries a message and an optional inner
 * exception, and create and delete variants that build an Italian message naming the entity
 * through string.Format.
 */
using System;

namespace One.Core.Data
{
    /// <summary>
    /// Base of the errors raised while reading or writing an entity.
    /// </summary>
    public class EntityException : Exception
    {
        public EntityException(Entity entity, string message) : this(entity, message, null)
        {
        }

        public EntityException(Entity entity, string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public class CreateEntityException : EntityException
    {
        /// <summary>
        /// Without a cause, the inner exception is null.
        /// </summary>
        public CreateEntityException(Entity entity) : this(entity, null)
        {
        }

        /// <summary>
        /// The entity appears in the message through its ToString; a null entity leaves that slot
        /// empty.
        /// </summary>
        public CreateEntityException(Entity entity, Exception innerException)
            : base(entity, string.Format("Errore nella creazione dell'entity {0}", entity), innerException)
        {
        }
    }

    public class DeleteEntityException : EntityException
    {
        public DeleteEntityException(Entity entity, Exception innerException)
            : base(entity, string.Format("Errore nella cancellazione dell'entity {0}", entity), innerException)
        {
        }
    }
}
