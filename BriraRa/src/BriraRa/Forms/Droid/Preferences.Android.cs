/*
 * Persists a Config's profiles and server connections in a private Android shared-preferences
 * store named by ConfigName. Setup subscribes to the config's EditEnded event and then loads the
 * stored values into it. When editing ends, the handler writes the profiles and connections back,
 * commits, and reloads, so the config mirrors what was stored. The "one" profile uses bare keys,
 * while the others use an area prefix such as "one2_".
 */
using System;
using BriraRa.Entities;

using Android.App;
using Android.Content;

namespace BriraRa.Forms.Droid
{
    public class Preferences
    {
        const string ConfigName = "BriraRa";
        const string CODAGE_KEY = "codage";
        const string PASSWORD_KEY = "password";
        const string DESCRIPTION_KEY = "description";

        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        Preferences() 
        {}

        public static void Setup(Config config)
        {
            var prefs = Android.App.Application.Context.GetSharedPreferences(ConfigName, FileCreationMode.Private);
            config.EditEnded += Config_EditEnded;
            ReadConfigs(prefs, config);
        }

        static void ReadConfigs(ISharedPreferences prefs, Config config)
        {
            // Profiles are cleared first, so the reload after each save does not duplicate
            // entries.
            config.Profiles.Clear();
            ProfileConfiguration profile;
            var profiles = new string[] { "2", "3", "4" };

            // The "one" profile is always added, falling back to the given defaults when nothing
            // is stored.
            profile = new ProfileConfiguration("one", config.UserPrivateDataPath, config.DataProvider.EngineType)
            {
                CodAge = prefs.GetString(CODAGE_KEY, "1"),
                Password = prefs.GetString(PASSWORD_KEY, ""),
                Description = prefs.GetString(DESCRIPTION_KEY, "Predefinita"),
            };
            config.Profiles.Add(profile);
            One.Common.Entities.ProfileConnection connection;
            foreach (var number in profiles)
            {
                var keyPrefix = "one" + number + "_";
                var codAge = prefs.GetString(keyPrefix + CODAGE_KEY, "");
                // An extra profile is loaded only when its codage is non-empty; for example, an
                // empty "one3_codage" means profile one3 is skipped.
                if (!string.IsNullOrEmpty(codAge))
                {
                    profile = new ProfileConfiguration("one"+number, config.UserPrivateDataPath, config.DataProvider.EngineType)
                    {
                        Description = prefs.GetString(keyPrefix + DESCRIPTION_KEY, $"Profilo {number}"),
                        CodAge = codAge,
                        Password = prefs.GetString(keyPrefix + PASSWORD_KEY, ""),
                    };
                    config.Profiles.Add(profile);
                }
            }

			config.Connections.Clear();
			connection = LoadConnection(prefs, "lan");
			if (connection.IsValid) { config.Connections.Add(connection); }
			connection = LoadConnection(prefs, "wan");
			if (connection.IsValid) { config.Connections.Add(connection); }
			connection = LoadConnection(prefs, "backup");
			if (connection.IsValid) { config.Connections.Add(connection); }

			// When no stored connection is valid, a demo server entry is added, so the list is
			// never empty after loading.
			if (config.Connections.Count == 0)
			{ // Default
				config.Connections.Add(new One.Common.Entities.ProfileConnection("demo") { Name = "One", Url = "demo.example:1177", IsDemoServer = true });
			}

            // Called once at the end, after both lists are fully rebuilt.
            config.NotifyChanges();
        }

		static One.Common.Entities.ProfileConnection LoadConnection(ISharedPreferences prefs, string id)
		{
			var address = prefs.GetString(id + "_server", "") ?? "";
			var port = prefs.GetString(id + "_serverport", "1177") ?? "1177";

			var conn = new One.Common.Entities.ProfileConnection(id);
            conn.Name = prefs.GetString(id + "_name", id)??id;
            if (!string.IsNullOrEmpty(address))
			{
				conn.Url = address + ":" + port;
			}
            return conn;
		}

		static void SaveConnection(ISharedPreferencesEditor editor, One.Common.Entities.ProfileConnection profile)
		{
			// Invalid connections have their keys removed, so stale values are not loaded again by
			// LoadConnection.
			if (profile.IsValid)
			{
                editor.PutString(profile.Id + "_server", profile.Address);
                editor.PutString(profile.Id + "_serverport", profile.Port.ToString());
                editor.PutString(profile.Id + "_name", profile.Name);
            }
			else
			{
                editor.Remove(profile.Id + "_server");
                editor.Remove(profile.Id + "_serverport");
                editor.Remove(profile.Id + "_name");
			}
		}

        static void Config_EditEnded(object sender, EventArgs e)
        {
            var config = (Config)sender;
            var prefs = Android.App.Application.Context.GetSharedPreferences(ConfigName, FileCreationMode.Private);
            var editor = prefs.Edit();
            foreach (var profile in config.Profiles)
            {
                // The prefix matches the keys read by ReadConfigs: area "one" uses bare keys, and
                // area "one2" writes "one2_codage".
                var keyPrefix = profile.Area != "one" ? profile.Area.ToLower() + "_" : "";
                
                editor.PutString(keyPrefix + CODAGE_KEY, profile.CodAge);
                editor.PutString(keyPrefix + PASSWORD_KEY, profile.Password);
                editor.PutString(keyPrefix + DESCRIPTION_KEY, profile.Description);
            }

            foreach(var conn in config.Connections)
            {
                SaveConnection(editor, conn);
            }

            // Commit happens before ReadConfigs, so the reload reads the values just written.
            editor.Commit();
            ReadConfigs(prefs, config);
        }
    }
}
