/*
 * Holds per-device preference values as properties that a base options class handles under a fixed
 * key and family. Each setter follows one pattern: it ignores an unchanged value, stores the new
 * one in its backing field, then calls WriteValue. WriteValue passes the property's own name to
 * the base writer through CallerMemberName. PropertyChanged is raised only when that base write
 * returns true. Setting Scope also rebuilds the separate scope exposed as WriteScope, which
 * returns null until Scope gets a non-null value.
 */
using One.Options;
using One.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BriraRa
{
    public class DevicePreferences : OptionsBase , INotifyPropertyChanged
    {
        private bool showTodaySchedule = true;
        private bool showTodayStats = true;
        private bool menuPinned = true;
        private int subscriberSchemaVer = 0;

        private int licenseModules = 0;
        private bool licensed = false;
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// The three sync dates start at DateTime.MinValue until a setter assigns them.
        /// </summary>
        private DateTime syncLastDate = DateTime.MinValue;
        private DateTime syncStatsLastDate = DateTime.MinValue;
        private DateTime syncLastInitDate = DateTime.MinValue;

        public DevicePreferences(OneStorage storage) : base(storage)
        {
        }

        public override string KeyName
        {
            get { return "Local.Preference"; }
        }

        public override string Fam => "Sys";

        public override OptionsScope Scope {  
            get { return base.Scope; }
            set {
                // The object casts force a reference comparison. Assigning the same instance again
                // does nothing, while a distinct instance with equal contents still replaces
                // base.Scope and rebuilds writeScope.
                if ((object)base.Scope != (object)value)
                {
                    base.Scope = value;
                    if(value == null)
                    {
                        writeScope = null;
                    }
                    else
                    {
                        // The write scope copies CodAz, Dispositivo and Ambito from the new scope
                        // but passes an empty string as the first constructor argument, so it
                        // differs from the read scope only in that value.
                        writeScope = new OptionsScope("", value.CodAz,  value.Dispositivo , value.Ambito );
                    }
                }
            } }

        /// <summary>
        /// Stays null until Scope receives a non-null value, and goes back to null when Scope is
        /// set to null.
        /// </summary>
        private OptionsScope writeScope;
        protected override OptionsScope WriteScope
        {
            get
            {
                return this.writeScope;
            }
        }

        /// <summary>
        /// The setter assigns the field before writing, so the field holds the new value even if
        /// WriteValue returns false. Only the PropertyChanged notification depends on that result.
        /// </summary>
        [Option("SubscriberSchemaVer", DefaultValue = 0)]
        public int SubscriberSchemaVer
        {
            get { return subscriberSchemaVer; }
            set {
                if (this.subscriberSchemaVer != value)
                {
                    this.subscriberSchemaVer = value;
                    WriteValue(this.subscriberSchemaVer);
                }
            }
        }
        [Option("LicenseModules", DefaultValue = 0)]
        public int LicenseModules
        {
            get { return licenseModules; }
            set
            {
                if (this.licenseModules != value)
                {
                    this.licenseModules = value;
                    WriteValue(this.licenseModules);
                }
            }
        }
        [Option("Licensed", DefaultValue = false)]
        public bool Licensed
        {
            get { return licensed; }
            set
            {
                if (this.licensed != value)
                {
                    this.licensed = value;
                    WriteValue(this.licensed);
                }
            }
        }

        [Option("ShowTodaySchedule", DefaultValue = false)]
        public bool ShowTodaySchedule
        {
            get { return showTodaySchedule; }
            set
            {
                if (this.showTodaySchedule != value)
                {
                    this.showTodaySchedule = value;
                    WriteValue(this.showTodaySchedule);
                }
            }
        }

        [Option("ShowTodayStats", DefaultValue = false)]
        public bool ShowTodayStats
        {
            get { return showTodayStats; }
            set
            {
                if (this.showTodayStats != value)
                {
                    this.showTodayStats = value;
                    WriteValue(this.showTodayStats);
                }
            }
        }



        [Option("MenuPinned", DefaultValue = true)]
        public bool MenuPinned
        {
            get { return menuPinned; }
            set
            {
                if (this.menuPinned != value)
                {
                    this.menuPinned = value;
                    WriteValue(this.menuPinned);
                }
            }
        }

        #region Data ultima sincronizzazione
        /// <summary>
        /// The sync date setters use DateTime inequality, which compares ticks only. A value that
        /// differs just in Kind, such as the same instant marked Utc instead of Local, counts as
        /// unchanged and is not written.
        /// </summary>
        [Option("SyncLastDate")]
        public DateTime SyncLastDate
        {
            get { return syncLastDate; }
            set
            {
                if (this.syncLastDate != value)
                {
                    this.syncLastDate = value;
                    WriteValue(this.syncLastDate);
                }
            }
        }

        [Option("SyncLastInitDate")]
        public DateTime SyncLastInitDate
        {
            get { return syncLastInitDate; }
            set
            {
                if (syncLastInitDate != value)
                {
                    syncLastInitDate = value;
                    WriteValue(syncLastInitDate);
                }
            }
        }

        [Option("SyncStatsLastDate")]
        public DateTime SyncStatsLastDate
        {
            get { return syncStatsLastDate; }
            set
            {
                if (this.syncStatsLastDate != value)
                {
                    this.syncStatsLastDate = value;
                    WriteValue(this.syncStatsLastDate);
                }
            }
        }

        #endregion


        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's property name, for example
        /// "MenuPinned" when called from MenuPinned. That same string reaches both the base writer
        /// and the PropertyChanged event.
        /// </summary>
        protected override bool WriteValue(object value, [CallerMemberName] string propertyName = null)
        {
            bool result = base.WriteValue(value, propertyName);
            if (result)
            {
                this.OnPropertyChanged(propertyName);
            }
            return result;
        }

        protected virtual void OnPropertyChanged(String name)
        {

            // The null-conditional call skips raising the event when no handler is attached, so
            // writes work without any subscriber.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        }
    }
}
