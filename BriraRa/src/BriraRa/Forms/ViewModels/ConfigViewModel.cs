/*
 * Wraps a Config for editing on a settings form. The constructor builds one
 * ProfileConfigurationViewModel per configured profile, pads the list with areas one2 to one4 and
 * selects the first entry. It also adds any missing Lan, Wan and Backup entries to
 * config.Connections. CodAge and Password forward to whichever profile is selected. The connection
 * properties read and write the matching ProfileConnection inside the shared Config. Save appends
 * new, valid profiles to config.Profiles and then calls NotifyEditEnded.
 */
using One.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using BriraRa.Entities;
using One.Common.Entities;

namespace BriraRa.Forms.ViewModels
{
    public class ConfigViewModel : ViewModel
    {
        /// <summary>
        /// Only the member names matter: ToString() of each is compared case-insensitively with
        /// ProfileConnection.Id, and its lowercase form becomes the id of a newly created
        /// connection, such as "lan".
        /// </summary>
        private enum ConnectionId : int
        {
            Lan = 0,
            Wan,
            Backup
        }

        /// <summary>
        /// Shared with the caller and changed in place: the constructor may add connections, and
        /// the connection setters edit them directly, so these changes reach the Config even if
        /// Save is never called.
        /// </summary>
        private Config config;
        private ObservableCollection<ProfileConfigurationViewModel> profiles;
        private ProfileConfigurationViewModel selectedProfile;

        public ConfigViewModel(Config config)
        {
            this.config = config;

            this.profiles = new ObservableCollection<ProfileConfigurationViewModel>();
            foreach (var profileConfiguration in this.config.Profiles)
            {
                var profileViewModel = new ProfileConfigurationViewModel(profileConfiguration);
                // Subscribing here is what lets a Description edit rebuild the list; padded
                // profiles get the same handler below.
                profileViewModel.PropertyChanged += this.ProfileViewModel_PropertyChanged;
                this.profiles.Add(profileViewModel);
            }

            // Fills slots 1 to 3 with one2 to one4 so four profiles are always listed; the first
            // configured profile stays at index 0. Insert at i assumes the earlier slots are
            // already filled.
            for (int i = 1; i < 4; i++)
            {
                var area = "one" + (i + 1).ToString();
                // Matching ignores case, so a configured profile with Area "ONE3" fills the one3
                // slot and no placeholder is inserted for it.
                var profile = this.profiles.FirstOrDefault(item => String.Compare(area, item.Area, ignoreCase: true) == 0);
                if (profile == null)
                {
                    profile = new ProfileConfigurationViewModel(area);
                    // Placeholders are labelled "Profilo 2" to "Profilo 4", one number higher than
                    // their index.
                    profile.Description = String.Format("Profilo {0}", i + 1);
                    profile.PropertyChanged += this.ProfileViewModel_PropertyChanged;
                    this.profiles.Insert(i, profile);
                }
            }


            // Assigned to the field rather than through the setter, so no SelectedProfile, CodAge
            // or Password notification is raised during construction.
            this.selectedProfile = this.profiles[0];

            EnsureConnectionProfileExists(ConnectionId.Lan);
            EnsureConnectionProfileExists(ConnectionId.Wan);
            EnsureConnectionProfileExists(ConnectionId.Backup);
        }

        /// <summary>
        /// Rebuilds the collection by clearing it and re-adding the same items in the same order,
        /// so bound lists reload and show the edited Description. The selection is saved first and
        /// written back through the setter afterwards. If clearing changed the selection, this
        /// restores it and re-raises the CodAge and Password notifications.
        /// </summary>
        private void ProfileViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Description")
            {
                var currProfile = this.SelectedProfile;
                var tmpProfiles = new ObservableCollection<ProfileConfigurationViewModel>(this.profiles);
                this.profiles.Clear();
                foreach (var profile in tmpProfiles)
                {
                    this.profiles.Add(profile);
                }
                tmpProfiles.Clear();
                this.SelectedProfile = currProfile;
            }
        }

        /// <summary>
        /// Only profiles that are not yet in the configuration and report IsValid are added. Each
        /// one gets a new ProfileConfiguration built from its Area, the config's
        /// UserPrivateDataPath and its engine type, with CodAge, Password and Description copied
        /// over. NotifyEditEnded runs even when nothing was added.
        /// </summary>
        public void Save()
        {
            foreach (var area in this.profiles)
            {
                if (!area.Exists && area.IsValid)
                {
                    config.Profiles.Add(new ProfileConfiguration(area.Area, config.UserPrivateDataPath, config.DataProvider.EngineType)
                    {
                        CodAge = area.CodAge,
                        Password = area.Password,
                        Description = area.Description
                    });
                }
            }
            config.NotifyEditEnded();
        }

        public ObservableCollection<ProfileConfigurationViewModel> Profiles
        {
            get
            {
                return this.profiles;
            }
        }

        public ProfileConfigurationViewModel SelectedProfile
        {
            get
            {
                return this.selectedProfile;
            }
            set
            {
                // CodAge and Password are read from the selected profile, so a new selection must
                // re-announce both.
                if (this.SetAndNotifyIfChanged(ref this.selectedProfile, value))
                {
                    this.NotifyPropertyChanged(() => this.CodAge);
                    this.NotifyPropertyChanged(() => this.Password);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected; a set with no selection is ignored. Any set with
        /// a selection raises the notification, even if the value is unchanged.
        /// </summary>
        public string CodAge
        {
            get { return this.selectedProfile?.CodAge; }
            set
            {
                if (this.selectedProfile != null)
                {
                    this.selectedProfile.CodAge = value;
                    this.NotifyPropertyChanged(() => this.CodAge);
                }
            }
        }

        public string Password
        {
            get { return this.selectedProfile?.Password; }
            set
            {
                if (this.selectedProfile != null)
                {
                    this.selectedProfile.Password = value;
                    this.NotifyPropertyChanged(() => this.Password);
                }
            }
        }

        /// <summary>
        /// Linear search of config.Connections that takes the first entry whose Id equals the enum
        /// name, ignoring case ("lan" matches Lan). When there is no match it returns
        /// ProfileConnection.Empty rather than null, so the property getters can dereference the
        /// result directly.
        /// </summary>
        ProfileConnection TryGetConnectionProfile(ConnectionId connectionId)
        {
            ProfileConnection profileConnection = null;
            foreach (var profile in config.Connections)
            {
                if (String.Compare(profile.Id, connectionId.ToString(), true) == 0)
                {
                    profileConnection = profile;
                    break;
                }
            }

            return profileConnection ?? ProfileConnection.Empty;
        }

        ProfileConnection EnsureConnectionProfileExists(ConnectionId connectionId)
        {
            var profile = TryGetConnectionProfile(connectionId);
            // A missing connection is detected by comparing with the Empty sentinel that
            // TryGetConnectionProfile returns. A new entry gets the lowercase enum name as its id
            // and port 1177.
            if (profile == ProfileConnection.Empty)
            {
                profile = new ProfileConnection(connectionId.ToString().ToLower());
                profile.Port = 1177;
                config.Connections.Add(profile);
            }

            return profile;
        }

        #region Connections

        /// <summary>
        /// Each connection property looks up its ProfileConnection again on every get and set. The
        /// setter compares with the current value first, so an unchanged value raises no
        /// notification.
        /// </summary>
        public string LANConnectionName
        {
            get { return TryGetConnectionProfile(ConnectionId.Lan).Name; }
            set
            {
                if (this.LANConnectionName != value)
                {
                    TryGetConnectionProfile(ConnectionId.Lan).Name = value;
                    this.NotifyPropertyChanged(() => this.LANConnectionName);
                }
            }
        }

        public string LANConnectionAddress
        {
            get { return TryGetConnectionProfile(ConnectionId.Lan).Address; }
            set
            {
                if (this.LANConnectionAddress != value)
                {
                    TryGetConnectionProfile(ConnectionId.Lan).Address = value;
                    this.NotifyPropertyChanged(() => this.LANConnectionAddress);
                }
            }
        }

        public int LANConnectionPort
        {
            get { return TryGetConnectionProfile(ConnectionId.Lan).Port; }
            set
            {
                if (this.LANConnectionPort != value)
                {
                    TryGetConnectionProfile(ConnectionId.Lan).Port = value;
                    this.NotifyPropertyChanged(() => this.LANConnectionPort);
                }
            }
        }

        public string WANConnectionName
        {
            get { return TryGetConnectionProfile(ConnectionId.Wan).Name; }
            set
            {
                if (this.WANConnectionName != value)
                {
                    TryGetConnectionProfile(ConnectionId.Wan).Name = value;
                    this.NotifyPropertyChanged(() => this.WANConnectionName);
                }
            }
        }

        public string WANConnectionAddress
        {
            get { return TryGetConnectionProfile(ConnectionId.Wan).Address; }
            set
            {
                if (this.WANConnectionAddress != value)
                {
                    TryGetConnectionProfile(ConnectionId.Wan).Address = value;
                    this.NotifyPropertyChanged(() => this.WANConnectionAddress);
                }
            }
        }

        public int WANConnectionPort
        {
            get { return TryGetConnectionProfile(ConnectionId.Wan).Port; }
            set
            {
                if (this.WANConnectionPort != value)
                {
                    TryGetConnectionProfile(ConnectionId.Wan).Port = value;
                    this.NotifyPropertyChanged(() => this.WANConnectionPort);
                }
            }
        }

        public string BackupConnectionName
        {
            get { return TryGetConnectionProfile(ConnectionId.Backup).Name; }
            set
            {
                if (this.BackupConnectionName != value)
                {
                    TryGetConnectionProfile(ConnectionId.Backup).Name = value;
                    this.NotifyPropertyChanged(() => this.BackupConnectionName);
                }
            }
        }

        public string BackupConnectionAddress
        {
            get { return TryGetConnectionProfile(ConnectionId.Backup).Address; }
            set
            {
                if (this.BackupConnectionAddress != value)
                {
                    TryGetConnectionProfile(ConnectionId.Backup).Address = value;
                    this.NotifyPropertyChanged(() => this.BackupConnectionAddress);
                }
            }
        }

        public int BackupConnectionPort
        {
            get { return TryGetConnectionProfile(ConnectionId.Backup).Port; }
            set
            {
                if (this.BackupConnectionPort != value)
                {
                    TryGetConnectionProfile(ConnectionId.Backup).Port = value;
                    this.NotifyPropertyChanged(() => this.BackupConnectionPort);
                }
            }
        }
        #endregion
    }
}
