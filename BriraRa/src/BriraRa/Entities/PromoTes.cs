/*
 * Defines a header entity keyed by a short Az and a string code, with a description, a TipiPromo
 * type, a date range and a note. PromoTes only adds the ModelInfo name on top of PromoTesEntity.
 * Setters raise notifications through SetAndNotifyIfChanged.
 */
using BriraRa.Constants;
using System;

using Xamarin.Forms;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// "PromoTes" is the model name passed to ModelInfo for this concrete class.
    /// </summary>
    [ModelInfo("PromoTes")]
    public class PromoTes : PromoTesEntity
    {
        public PromoTes() : this(new PromoTesKey()) { }

        public PromoTes(PromoTesKey key) : base(key) { }
    }

    public class PromoTesKey : CompositeKeyAzCodAsString
    {
        /// <summary>
        /// The default key is Az 0 with an empty code.
        /// </summary>
        public PromoTesKey() : this(0, "") { }
        public PromoTesKey(short az, string cod) : base(az, cod) { }
    }

    public class PromoTesEntity : OneEntity
    {
        public PromoTesEntity() : this(new PromoTesKey()) {}

        public PromoTesEntity(PromoTesKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public PromoTesKey Key { get; protected set; }

        [DataProperty]
        public string Des { get { return des; } set { this.SetAndNotifyIfChanged<string>(ref this.des, value, nameof(Des)); } }
        [DataProperty]
        public TipiPromo Tipo { get { return tipo; } set { this.SetAndNotifyIfChanged<TipiPromo>(ref this.tipo, value, nameof(Tipo)); } }
        [DataProperty]
        public DateTime DaData { get { return daData; } set { this.SetAndNotifyIfChanged<DateTime>(ref this.daData, value, nameof(DaData)); } }
        [DataProperty]
        public DateTime AData { get { return aData; } set { this.SetAndNotifyIfChanged<DateTime>(ref this.aData, value, nameof(AData)); } }
        [DataProperty]
        public string Note { get { return note; } set { this.SetAndNotifyIfChanged<string>(ref this.note, value, nameof(Note)); } }


        /// <summary>
        /// des and note have no initializer, so Des and Note read null until they are set. This
        /// differs from the string fields that other entities here initialize to "".
        /// </summary>
        string des;
        TipiPromo tipo;
        /// <summary>
        /// DaData and AData default to DateTime.MinValue until they are set.
        /// </summary>
        DateTime daData;
        DateTime aData;
        string note;
    }
}
