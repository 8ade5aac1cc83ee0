/*
 * Holds app configuration with platform, idiom and lists of connections and profiles. Read builds
 * a default profile under the user's private data path and, when that profile's folder is missing,
 * creates it and moves any older database file and folders from the private data root into it.
 */
using One.Common.Entities;
using One.Core.Data;
using One.Forms;
using BriraRa.Entities;
using System.Collections.Generic;
using System.IO;
using ProfileConfiguration = BriraRa.Entities.ProfileConfiguration;

namespace BriraRa
{
    public class Config : OneAppConfig
    {

        public string Plaform { get; set; }
        public string Idiom { get; set; }

        /// <summary>
        /// Both lists start empty; their setters are private, so callers add to these same list
        /// instances.
        /// </summary>
        public Config (string platform, string idiom, DataProvider defaultProvider, string userPrivateDataBasePath, string externalDataPath) 
			: base (defaultProvider, userPrivateDataBasePath, externalDataPath)
        {
            Plaform = platform;
            Idiom = idiom;
            Connections = new List<ProfileConnection>();
            Profiles = new List<ProfileConfiguration>();
        }

        public List<ProfileConnection> Connections { get; private set; }
        public List<ProfileConfiguration> Profiles { get; private set; }

        public override void Read()
        {
            // Base reading comes first, then the default profile is derived from
            // UserPrivateDataPath and the provider's engine type.
            base.Read();
            var profile = new ProfileConfiguration("one", this.UserPrivateDataPath, this.DataProvider.EngineType) { Description = "Predefinita" };
            // The move runs only while the profile folder is absent, so once it exists, later
            // calls to Read move nothing.
            if (!Directory.Exists(profile.BasePath))
            {
                Directory.CreateDirectory(profile.BasePath);
                string oldPath = Path.Combine(this.UserPrivateDataPath, "One.db");
                if (File.Exists(oldPath))
                {
                    File.Move(oldPath, profile.OnePath);
                }
                oldPath = Path.Combine(this.UserPrivateDataPath, "Catalogo");
                if (Directory.Exists(oldPath))
                {
                    Directory.Move(oldPath, profile.BasePath);
                }
                oldPath = Path.Combine(this.UserPrivateDataPath, "ResourceFiles");
                if (Directory.Exists(oldPath))
                {
                    Directory.Move(oldPath, profile.BasePath);
                }
            }
        }
    }
}
