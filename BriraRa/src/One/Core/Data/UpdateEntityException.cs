/*
 * Exception for a failed entity update, with an Italian message from the entity's ToString text
 * and an optional inner exception.
 */
using System;

namespace One.Core.Data
{
    public class UpdateEntityException : EntityException
    {
        public UpdateEntityException(Entity entity) : this(entity, null)
        {
        }

        public UpdateEntityException(Entity entity, Exception innerException)
            : base(entity, string.Format("Errore nell'aggiornamento dell'entity {0}", entity.ToString()), innerException)
        {
        }
    }
}
