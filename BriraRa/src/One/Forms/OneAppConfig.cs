/*
 * Holds app-wide settings: a data provider, a private data folder, an external storage folder that
 * falls back to the private one, a database file name and a per-device identifier. Read creates
 * the private folder if it is missing, then loads the device id from a text file in that folder.
 * When the file is missing or cannot be parsed, it generates a new id and saves it. The Changed
 * and EditEnded events fire only when callers invoke the matching notify methods.
 */
using One.Core.Data;
using System;
using System.IO;

namespace One.Forms
{
    public abstract class OneAppConfig
    {
        string externalStorageDataPath;

        public event EventHandler Changed;

        public event EventHandler EditEnded;

        public OneAppConfig(DataProvider defaultProvider, string userPrivateDataBasePath, string externalDataPath)
        {
            DataProvider = defaultProvider;
            UserPrivateDataPath = userPrivateDataBasePath;
            // A null external path falls back to the private path, and the ExternalStorageDataPath
            // getter repeats that fallback.
            externalStorageDataPath = externalDataPath ?? userPrivateDataBasePath;
        }
        public DataProvider DataProvider { get; private set; }
        public string UserPrivateDataPath { get; private set; }
        public string ExternalStorageDataPath { get { return externalStorageDataPath ?? UserPrivateDataPath; } }

        /// <summary>
        /// Database Name with Extension
        /// </summary>
        public string DatabaseName { get; set; } = "One.db";

        public virtual Guid DeviceId { get; protected set; } = Guid.Empty;

        public void NotifyChanges()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notify When forms editing ended.
        /// </summary>
        public void NotifyEditEnded()
        {
            if (EditEnded != null)
                EditEnded(this, EventArgs.Empty);
        }

        public virtual void Read()
        {
            if (!Directory.Exists(UserPrivateDataPath))
                Directory.CreateDirectory(UserPrivateDataPath);

            // Once DeviceId is non-empty, later Read calls leave it and the file untouched.
            if (DeviceId == Guid.Empty)
            {
                string fname = Path.Combine(UserPrivateDataPath, "device-id.txt");
                Guid deviceId;

                if (System.IO.File.Exists(fname) && Guid.TryParse(System.IO.File.ReadAllText(fname), out deviceId))
                    DeviceId = deviceId;

                if (DeviceId == Guid.Empty)
                    CreateDeviceId(fname);
            }
        }


        protected void CreateDeviceId(string saveToFile)
        {
            DeviceId = Guid.NewGuid();
            // Saved as 32 hex digits without hyphens ("N" format), which Guid.TryParse in Read
            // accepts.
            System.IO.File.WriteAllText(saveToFile, DeviceId.ToString("N"));
        }
    }
}
