using One.Core.Data;
using System;
using One.Common.Entities;

namespace BriraRa.Entities
{
    /// <summary>
    /// # **T B L I S T I N O** #
    /// 
    /// Tabella dei listini      
    /// </summary>
    [ModelInfo("TbListini")] 
    public class TbListino : OneEntity
    {
        public TbListino() : this(new TbListinoKey()) { }
        public TbListino(TbListinoKey key)
        {
            Key = key;
        }
        
        [CompositeKeyProperty]
        public TbListinoKey Key { get; protected set; }

        /// <summary>
        /// Descrizione del listino
        /// </summary>
        [DataProperty]
        public string Des { get; set; }
        /// <summary>
        /// Tipo. Se "P" Listino Preferenziale - Altri valori non utilizzati
        /// </summary>
        [DataProperty]
        public string Tipo { get; set; }
        /// <summary>
        /// Flag Prezzo ivato - Non utilizzata
        /// </summary>		
        [DataProperty]
        public bool Ivato { get; set; }

        public override string ToString()
        {
            return string.Format("{0}", Des);
        }

        /// <summary>
        /// Equality and hashing use only the key, so two price lists with the same company and code
        /// are equal even if their description differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TbListino;
            if (other == null) return false;
            return other.Key.Equals(Key);
        }

        /// <summary>
        /// Must stay consistent with Equals, which compares only the key.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }    
}
