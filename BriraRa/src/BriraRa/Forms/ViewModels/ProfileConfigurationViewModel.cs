/*
 * Edits a profile configuration's agent code, password and description, either for a new area with
 * no backing profile or for an existing ProfileConfiguration. When a profile is attached, each
 * setter writes the value through to it before updating the local copy and notifying, so the
 * profile changes as the user edits. Exists reports whether a profile is attached, and IsValid
 * requires only a non-empty agent code.
 */
using BriraRa.Entities;
using BriraRa.Repositories;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    public class ProfileConfigurationViewModel : ObservableObject
    {
        private string area;

        private string codAge;

        private string password;

        private string description;

        private ProfileConfiguration profile;

        public string Area
        {
            get { return area; }
        }

        public string CodAge
        {
            get
            {
                return codAge;
            }
            set
            {
                // The profile is written before, and regardless of, the equality check inside
                // SetAndNotifyIfChanged.
                if (profile != null)
                {
                    profile.CodAge = value;
                }

                this.SetAndNotifyIfChanged(ref codAge, value);
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (profile != null)
                {
                    profile.Password = value;
                }

                this.SetAndNotifyIfChanged(ref password, value);
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (profile != null)
                {
                    profile.Description = value;
                }

                this.SetAndNotifyIfChanged(ref description, value);
            }
        }

        public bool Exists
        {
            get { return profile != null; }
        }

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(CodAge);
            }
        }

        public ProfileConfigurationViewModel(string area)
        {
            this.area = area;
        }

        public ProfileConfigurationViewModel(ProfileConfiguration profile) : this(profile.Area)
        {
            this.profile = profile;

            // Fields are copied directly so construction raises no change notifications.
            codAge = profile.CodAge;
            password = profile.Password;
            description = profile.Description;
        }
    }
}
