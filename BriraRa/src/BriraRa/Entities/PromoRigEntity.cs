/*
 * Holds one row as an entity whose Key is fixed by the constructor, plus data columns that raise
 * change notifications. Every setter goes through SetAndNotifyIfChanged, which receives the
 * property name from nameof. CodIva is tagged as present only from schema version 5 onward.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    public class PromoRigEntity : OneEntity
    {
        /// <summary>
        /// Starts from a default PromoRigKey, so a blank row still has a non-null Key.
        /// </summary>
        public PromoRigEntity() : this(new PromoRigKey())
        {
        }

        public PromoRigEntity(PromoRigKey key)
        {
            this.Key = key;
        }

        /// <summary>
        /// The setter is protected, so outside code can't replace the key after construction.
        /// Subclasses still can.
        /// </summary>
        [CompositeKeyProperty]
        public PromoRigKey Key { get; protected set; }
        [DataProperty] public virtual string CodArt { get { return codArt; } set { this.SetAndNotifyIfChanged<string>(ref this.codArt, value, nameof(CodArt)); } }
        [DataProperty] public virtual decimal QtaMag { get { return qtaMag; } set { this.SetAndNotifyIfChanged<decimal>(ref this.qtaMag, value, nameof(QtaMag)); } }
        [DataProperty] public virtual decimal Prz { get { return prz; } set { this.SetAndNotifyIfChanged<decimal>(ref prz, value, nameof(Prz)); } }
        [DataProperty] public virtual decimal Sco1 { get { return sco1; } set { this.SetAndNotifyIfChanged<decimal>(ref sco1, value, nameof(Sco1)); } }
        [DataProperty] public virtual decimal Sco2 { get { return sco2; } set { this.SetAndNotifyIfChanged<decimal>(ref sco2, value, nameof(Sco2)); } }
        [DataProperty] public virtual decimal Sco3 { get { return sco3; } set { this.SetAndNotifyIfChanged<decimal>(ref sco3, value, nameof(Sco3)); } }
        [DataProperty] public virtual decimal Sco4 { get { return sco4; } set { this.SetAndNotifyIfChanged<decimal>(ref sco4, value, nameof(Sco4)); } }
        [DataProperty] public virtual decimal Sco5 { get { return sco5; } set { this.SetAndNotifyIfChanged<decimal>(ref sco5, value, nameof(Sco5)); } }
        [DataProperty] public virtual decimal Sco6 { get { return sco6; } set { this.SetAndNotifyIfChanged<decimal>(ref sco6, value, nameof(Sco6)); } }
        /// <summary>
        /// Ord is the only data property here that isn't virtual, so subclasses can't override it.
        /// </summary>
        [DataProperty] public int Ord { get { return ord; } set { this.SetAndNotifyIfChanged<int>(ref this.ord, value, nameof(Ord)); } }
        [DataProperty] public virtual byte TipoOmag { get { return tipoOmag; } set { this.SetAndNotifyIfChanged<byte>(ref tipoOmag, value, nameof(TipoOmag)); } }
        /// <summary>
        /// The DataProperty attribute marks this column with FromSchemaVersion = 5, so it is tied
        /// to later schema versions.
        /// </summary>
        [DataProperty(FromSchemaVersion = 5)] public virtual string CodIva { get { return codIva; } set { this.SetAndNotifyIfChanged<string>(ref this.codIva, value, nameof(CodIva)); } }

        /// <summary>
        /// The numeric fields start at their defaults of 0 until they are loaded or assigned.
        /// </summary>
        decimal qtaMag, prz, sco1, sco2, sco3, sco4, sco5, sco6;
        int ord;
        byte tipoOmag; 
        /// <summary>
        /// The string fields start empty rather than null, so CodArt and CodIva read "" on a new
        /// row.
        /// </summary>
        string codArt = "";
        string codIva = "";
    }
}
