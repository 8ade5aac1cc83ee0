/*
 * Pairs a ProfileConnection with a display description; both are fixed at construction and exposed
 * read-only, so nothing here ever raises a change notification.
 */
using One.Common;
using One.Common.Entities;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    public class ProfileConnectionViewModel : ObservableObject
    {
        public ProfileConnectionViewModel(ProfileConnection connection, string description)
        {
            this.connection = connection;
            this.description = description;
        }

        private ProfileConnection connection;

        public string Description
        {
            get { return description; }
        }

        public ProfileConnection ProfileConnection
        {
            get { return connection; }
        }

        private string description;
    }
}
