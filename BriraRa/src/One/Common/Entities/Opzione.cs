/*
 * Entity that ModelInfo ties to "Opzioni", keyed by a long Id and carrying Fam, Nome, Area,
 * Azienda, Dispositivo, Username, Ambito, a Tipo byte and a string Val. Audit fields come from
 * OneEntity, and Azienda is the one property flagged as the company field.
 */
using System;
using One.Core.Data;

namespace One.Common.Entities
{
    [ModelInfo("Opzioni")]
    public class Opzione : OneEntity
    {
        #region Constructor
        public Opzione()
        {
        }
        /// <summary>
        /// Because Id has a protected setter, this constructor is the only way outside derived
        /// types to give it a value; the parameterless one leaves it at 0.
        /// </summary>
        public Opzione(long id) 
        {
            this.Id = id;
        }

        #endregion

        #region Properties

        [KeyProperty]
        public long Id
        {
            get; protected set;
        }
        [DataProperty]
        public string Fam
        {
            get; set;
        }
        [DataProperty]
        public string Nome
        {
            get; set;
        }
        [DataProperty]
        public string Area
        {
            get; set;
        }
        /// <summary>
        /// IsCompanyField is set only on this 16-bit property.
        /// </summary>
        [DataProperty(IsCompanyField = true)]
        public Int16 Azienda
        {
            get; set;
        }

        [DataProperty]
        public string Dispositivo
        {
            get; set;
        }

        [DataProperty]
        public string Username
        {
            get; set;
        }

        [DataProperty]
        public string Ambito
        {
            get; set;
        }
        [DataProperty]
        public byte Tipo
        {
            get; set;
        }
        [DataProperty]
        public string Val
        {
            get; set;
        }

        #endregion
    }
}
