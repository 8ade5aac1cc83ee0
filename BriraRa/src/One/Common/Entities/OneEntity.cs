/*
 * Base entity that adds insert and modification timestamps, insert and modification user IDs, a
 * StaRec byte and a Guid to Entity, each tagged with DataProperty. Derived entities such as
 * Opzione inherit these columns and add their own key and data properties.
 */
using System;
using One.Core.Data;

namespace One.Common.Entities
{
    public class OneEntity : Entity
    {
        #region Constructor
        public OneEntity()
        {
        }
        #endregion

        #region Properties

        [DataProperty]
        public DateTime DataIns
        {
            get; set;
        }
        [DataProperty]
        public DateTime DataMod
        {
            get; set;
        }
        [DataProperty]
        public string UidIns
        {
            get; set;
        }
        [DataProperty]
        public string UidMod
        {
            get; set;
        }
        [DataProperty]
        public byte StaRec
        {
            get; set;
        }
        [DataProperty]
        public Guid Guid
        {
            get; set;
        }
        #endregion
    }
}
