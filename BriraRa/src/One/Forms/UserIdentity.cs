using System;

namespace One.Forms
{
	/// <summary>
	/// This class contains the references to the identity of a user of the frontend
	/// </summary>
	public class UserIdentity
	{
        public static readonly UserIdentity Nobody = new UserIdentity("nobody");

        public UserIdentity(string username)
        {
            this.Username = username;
        }

        public string Username { get; private set; }

        public string Password { get; set; }

        /// <summary>
        /// Usernames match ignoring case, so "Admin" and "admin" are the same user.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as UserIdentity;

            if (other == null)
                return false;

            return string.Compare(this.Username, other.Username, true) == 0;
        }

        /// <summary>
        /// Hashes the upper-cased name so names that are equal ignoring case get the same hash; a
        /// null name hashes like an empty one.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Username ?? "").ToUpper().GetHashCode();
        }
    }
}
