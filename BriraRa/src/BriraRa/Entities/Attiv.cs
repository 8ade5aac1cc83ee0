/*
 * Models a CRM activity record (model "Attiv") and AttivKey, its composite key. The column
 * properties raise change notifications. Four related records (contact, opportunity, activity type
 * and campaign) are read through relations that combine the bound storage's company code with the
 * matching code field. OnPropertyChanged resets a relation when its code changes and sets IsDirty
 * on any edit made outside initialization. Setting Stato to 1 fills in the execution date and
 * duration when no execution date is stored yet.
 */
using Newtonsoft.Json;
using One.Common.Entities;
using One.Core.Data;
using One.Repositories;
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using LorleTec.Core.Data;
using BriraRa;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
    //==================== attività crm
    [ModelInfo("Attiv")]
    public class Attiv : OneEntity, IOriginalValues<Attiv>
    {
        /// <summary>
        /// Created on the first read of OriginalValue; BindTo keeps it on the same storage as this
        /// entity.
        /// </summary>
        private Attiv originalValue;
        private HasOneRelation<Contatto> contatto;
        private HasOneRelation<Opport> opport;
        private HasOneRelation<TbTipiAtt> tbTipiAtt;
        private HasOneRelation<TbCamp> tbCamp;
        /// <summary>
        /// Durations in hours as decimals. DataFinePre and DataFineEse split them into whole hours
        /// and minutes.
        /// </summary>
        protected decimal tempPre;
        protected decimal tempEse;

        /// <summary>
        /// The relation loaders read these codes when they run, not when they are built. Each code
        /// is paired with the storage's company code to form the related key.
        /// </summary>
        protected int codCont;
        protected int codTipoAtt;
        protected int codOpp;
        protected int codCamp;
        protected byte stato;
        /// <summary>
        /// Not marked DataProperty; OnPropertyChanged sets it to true on edits.
        /// </summary>
        private bool isDirty;

        public Attiv()
            : this(new AttivKey())
        {
        }

        /// <summary>
        /// Strings start empty and dates start at SqlDateMin. The Stato setter reads a DataEse at
        /// or below SqlDateMin as "no execution date recorded".
        /// </summary>
        protected string des = "";
        protected string luogo = "";
        protected DateTime dataPre = SqlLiterals.SqlDateMin;
        protected DateTime dataEse = SqlLiterals.SqlDateMin;
        protected string codAge = "";
        protected string rif = "";
        protected string note = "";
        protected bool visMob = true;

        /// <summary>
        /// Each loader casts storage to OneStorage only when it runs. Reading Contatto, Opport,
        /// TbTipiAtt, TbCamp or Info therefore needs a prior BindTo with a OneStorage, or the
        /// loader fails.
        /// </summary>
        public Attiv(AttivKey key)
        {
            this.Key = key;
            contatto = new HasOneRelation<Contatto>(() => { OneStorage s = (OneStorage)storage; return new ContattiRepository(s).Read(new ContattoKey(s.CodAz, codCont)); });
            opport = new HasOneRelation<Opport>(() => { OneStorage s = (OneStorage)storage; return new OpportRepository(s).Read(new OpportKey(s.CodAz, codOpp)); });
            tbTipiAtt = new HasOneRelation<TbTipiAtt>(() => { OneStorage s = (OneStorage)storage; return new TbTipiAttRepository(s).Read(new TbTipiAttKey(s.CodAz, codTipoAtt)); });
            tbCamp = new HasOneRelation<TbCamp>(() => { OneStorage s = (OneStorage)storage; return new TbCampRepository(s).Read(new TbCampKey(s.CodAz, codCamp)); });
        }

        [CompositeKeyProperty]
        public AttivKey Key { get; protected set; }

        [DataProperty]
        public string Des
        {
            get { return des; }
            set { this.SetAndNotifyIfChanged(ref des, value); }
        }
        [DataProperty]
        public string Luogo
        {
            get { return luogo; }
            set { this.SetAndNotifyIfChanged(ref luogo, value); }
        }

        [DataProperty]
        public Byte Stato
        {
            get { return stato; }
            set
            {
                // The auto-fill runs only when the value actually changes to 1 and no execution
                // date is set. Setting Stato to 1 at 14:37:52 gives DataEse today at 14:37:00 and
                // TempEse 0.5 (30 minutes). An existing DataEse is left untouched. Both values go
                // through the property setters, so they raise notifications and mark IsDirty.
                if (this.SetAndNotifyIfChanged(ref stato, value) && stato == 1 && dataEse <= SqlLiterals.SqlDateMin)
                {
                    DateTime now = DateTime.Now;
                    this.DataEse = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                    this.TempEse = 0.5m;
                }
            }
        }
        [DataProperty]
        public DateTime DataPre
        {
            get { return dataPre; }
            set { this.SetAndNotifyIfChanged(ref dataPre, value); }
        }
        [DataProperty]
        public Decimal TempPre
        {
            get { return tempPre; }
            set { this.SetAndNotifyIfChanged(ref tempPre, value); }
        }
        [DataProperty]
        public DateTime DataEse
        {
            get { return dataEse; }
            set { this.SetAndNotifyIfChanged(ref dataEse, value); }
        }
        [DataProperty]
        public Decimal TempEse
        {
            get { return tempEse; }
            set { this.SetAndNotifyIfChanged(ref tempEse, value); }
        }
        [DataProperty]
        public string CodAge
        {
            get { return codAge; }
            set { this.SetAndNotifyIfChanged(ref codAge, value); }
        }
        [DataProperty]
        public int CodCont
        {
            get { return codCont; }
            set { this.SetAndNotifyIfChanged(ref codCont, value); }
        }
        [DataProperty]
        public int CodTipoAtt
        {
            get { return codTipoAtt; }
            set { this.SetAndNotifyIfChanged(ref codTipoAtt, value); }
        }
        [DataProperty]
        public int CodOpp
        {
            get { return codOpp; }
            set { this.SetAndNotifyIfChanged(ref codOpp, value); }
        }
        [DataProperty]
        public int CodCamp
        {
            get { return codCamp; }
            set { this.SetAndNotifyIfChanged(ref codCamp, value); }
        }
        [DataProperty]
        public string Rif
        {
            get { return rif; }
            set { this.SetAndNotifyIfChanged(ref rif, value); }
        }
        [DataProperty]
        public string Note
        {
            get { return note; }
            set { this.SetAndNotifyIfChanged(ref note, value); }
        }
        [DataProperty]
        public Boolean VisMob
        {
            get { return visMob; }
            set { this.SetAndNotifyIfChanged(ref visMob, value); }
        }

        public DateTime DataFinePre
        {
            // Whole hours come from the truncated value and minutes from the rounded fraction
            // times 60. A TempPre of 1.75 gives 1 h 45 min, so a DataPre of 09:00 ends at 10:45.
            // Seconds are always 0.
            get { return dataPre.Add(new TimeSpan((int)Math.Truncate(this.tempPre), (int)Math.Round((this.tempPre - Math.Truncate(this.tempPre)) * 60), 0)); }
        }

        public DateTime DataFineEse
        {
            // Same split as DataFinePre, applied to DataEse and TempEse.
            get { return dataEse.Add(new TimeSpan((int)Math.Truncate(this.TempEse), (int)Math.Round((this.TempEse - Math.Truncate(this.TempEse)) * 60), 0)); }
        }

        /// <summary>
        /// After a code change OnPropertyChanged resets the relation, so the next read runs the
        /// loader with the new code.
        /// </summary>
        public Contatto Contatto { get { return contatto.Value; } }
        public Opport Opport { get { return opport.Value; } }
        public TbTipiAtt TbTipiAtt { get { return tbTipiAtt.Value; } }
        public TbCamp TbCamp { get { return tbCamp.Value; } }

        /// <summary>
        /// Joins Des, Luogo and the contact's Des with " - ", skipping an empty Luogo or contact
        /// name. Des "A", Luogo "" and contact "B" give "A - B". Reading Info also runs the contact
        /// loader.
        /// </summary>
        public string Info
        {
            get
            {
                StringBuilder s = new StringBuilder();
                s.Append(Des ?? "");
                if (!string.IsNullOrEmpty(Luogo))
                {
                    s.Append(" - " + Luogo);

                }
                if (!string.IsNullOrEmpty(contatto.Value.Des))
                {
                    s.Append(" - " + contatto.Value.Des);
                }
                return s.ToString();
            }
        }




        /// <summary>
        /// Returns a blank Attiv bound to this entity's storage, created on first read. Nothing
        /// here copies the current values into it.
        /// </summary>
        public virtual Attiv OriginalValue
        {
            get
            {
                if (originalValue == null)
                {
                    originalValue = new Attiv();
                    originalValue.BindTo(storage);
                }
                return originalValue;
            }
        }

        public Boolean IsDirty
        {
            get { return isDirty; }
            set { this.SetAndNotifyIfChanged(ref isDirty, value); }
        }
        /// <summary>
        /// The original-value copy is rebound as well, so both objects share one storage.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            base.BindTo(storage);
            if (originalValue != null)
            {
                originalValue.BindTo(storage);
            }
        }
        public override string ToString()
        {
            return $"{Des}";
        }

        /// <summary>
        /// Identity rests on the key alone, so two instances with equal keys are equal whatever
        /// their data.
        /// </summary>
        public override bool Equals(object obj)
        {
            Attiv attiv = obj as Attiv;
            if (attiv == null)
            {
                return false;
            }
            return attiv.Key.Equals(this.Key);
        }


        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A changed code invalidates the related record, and notifying the navigation property
            // lets bound views read it again.
            if (e.PropertyName == Property.Name<Attiv>(() => CodCont))
            {
                contatto.Reset();
                NotifyPropertyChanged(() => Contatto);
            }
   
            else if (e.PropertyName == Property.Name<Attiv>(() => CodCamp))
            {
                tbCamp.Reset();
                NotifyPropertyChanged(() => TbCamp);
            }
            else if (e.PropertyName == Property.Name<Attiv>(() => CodTipoAtt))
            {
                tbTipiAtt.Reset();
                NotifyPropertyChanged(() => TbTipiAtt);
            }
            else if (e.PropertyName == Property.Name<Attiv>(() => CodOpp))
            {
                opport.Reset();
                NotifyPropertyChanged(() => Opport);
            }
            else if (e.PropertyName == Property.Name<Attiv>(() => Contatto) || e.PropertyName == Property.Name<Attiv>(() => Luogo))
                NotifyPropertyChanged<String>(() => Info);

            // IsDirty is excluded so that setting it back to false is not undone by its own change
            // notification. Changes made while Initializing leave the flag alone.
            if (!Initializing && e.PropertyName != Property.Name<Attiv>(() => IsDirty))
                IsDirty = true;

        }
    }
    /// <summary>
    /// Composite key made of company, PartId and Cod; Az is flagged as the company field.
    /// </summary>
    public class AttivKey
    {
        [KeyProperty(IsCompanyField = true)]
        public Int16 Az { get; set; }
        [KeyProperty]
        public string PartId { get; set; }
        [KeyProperty]
        public Int32 Cod { get; set; }

        /// <summary>
        /// The default key is (0, "", 0).
        /// </summary>
        public AttivKey() :
            this(0, "", 0)
        {
        }

        public AttivKey(Int16 az, string partId, Int32 cod)
        {
            this.Az = az;
            this.PartId = partId;
            this.Cod = cod;
        }

        /// <summary>
        /// Az and Cod must match exactly, while PartId is compared ignoring case in the current
        /// culture, so "ab" equals "AB".
        /// </summary>
        public override bool Equals(object obj)
        {
            AttivKey key = obj as AttivKey;
            if (key == null)
            {
                return false;
            }
            return this.Az == key.Az && this.Cod == key.Cod && string.Compare(this.PartId, key.PartId, true) == 0;
        }

        public override int GetHashCode()
        {
            // The hash ignores PartId's case, as Equals does.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}", this.Az, this.PartId, this.Cod));
        }

        /// <summary>
        /// Takes the highest Cod stored for this Az and PartId and adds 1, so a maximum of 41
        /// yields 42. It reads through Application.Current.One, not a passed-in storage.
        /// </summary>
        internal static AttivKey CreateNewKey(Int16 az, string partId)
        {
            return new AttivKey(az, partId, new AttivRepository(Application.Current.One).MaxCod(az, partId) + 1);
        }

        public static readonly AnagKey Empty = new AnagKey();
    }
}
