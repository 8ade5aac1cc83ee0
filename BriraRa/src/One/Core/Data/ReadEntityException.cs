/*
 * Exception for failed entity reads, with an Italian message built from the entity's ToString
 * text, or from the type name when no instance is available.
 */
using System;

namespace One.Core.Data
{
    public class ReadEntityException : EntityException
    {
        public ReadEntityException(Entity entity) : this(entity, null)
        {
        }

        public ReadEntityException(Type entityType, Exception innerException)
            : base(null, string.Format("Errore nella lettura dell'entity {0}", entityType.Name), innerException)
        {
        }

        /// <summary>
        /// The entity must be non-null, since its ToString is called while building the message.
        /// </summary>
        public ReadEntityException(Entity entity, Exception innerException)
            : base(entity, string.Format("Errore nella lettura dell'entity {0}", entity.ToString()), innerException)
        {
        }
    }
}
