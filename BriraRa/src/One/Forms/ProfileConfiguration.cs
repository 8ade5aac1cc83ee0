/*
 * Holds the settings for one profile area and derives where its database lives and how to connect
 * to it. The constructor rejects an empty area, sets CodAz to 1 and builds the base folder from
 * the user data path and the area in lower case. Description and CodAz raise change notifications
 * through the observable base class, while the paths stay fixed after construction.
 */
using One.Core.Data;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using LorleTec.Foundations;

namespace One.Forms
{
	public class ProfileConfiguration : ObservableObject
	{
        protected string basePath;
        protected string databaseFilename;
		protected DbEngine dbEngineType;

		protected string area = "";
        protected short codAz;
        private string description = "";

        public ProfileConfiguration(string area, string userPrivateDataPath, string databaseFilename, DbEngine dbEngineType)
        {
            // Null is rejected as well as "", since Path.Combine and ToLower below need a real
            // area code.
            if (string.IsNullOrEmpty(area))
                throw new ArgumentException("Il codice dell'area non può essere vuoto");

            this.area = area;
            this.codAz = 1;

            // Only the folder name is lowered: area "ABC" under "/data" gives "/data/abc", while
            // Area still returns "ABC".
            this.basePath = Path.Combine(userPrivateDataPath, area.ToLower());
            this.databaseFilename = databaseFilename;
            this.dbEngineType = dbEngineType;
        }

		public string Area
		{
            get => this.area;
		}

        public string Description
		{
            get => this.description;
            set => this.SetAndNotifyIfChanged(ref this.description, value);
		}

        public short CodAz
        {
			get => this.codAz;
			set => this.SetAndNotifyIfChanged(ref this.codAz, value);
		}


        public string BasePath
		{
			get => this.basePath;
		}

        public string OnePath
		{
			// Each read recombines the folder and file name, so basePath "/data/abc" and "one.db"
			// give "/data/abc/one.db".
			get => Path.Combine(this.basePath, this.databaseFilename);
		}

		public string OneConnectionString
		{
			get
            {
				string result = "Data Source=" + OnePath;
				// Only the Sqlite engine gets the extra option, so other engines receive just
				// "Data Source=" and the path.
				if (this.dbEngineType == DbEngine.Sqlite)
					result += ";BinaryGUID=0;";
				return result;
			}
		}

		public override bool Equals(object obj)
		{
			ProfileConfiguration other = obj as ProfileConfiguration;

			if (other is null)
				return false;

			// The comparison uses the combined OnePath, not the folder and file name on their own,
			// and compares Area with ordinal, case-sensitive string equality.
			return CodAz == other.CodAz 
				&& OnePath == other.OnePath 
				&& Area == other.Area
				&& this.dbEngineType == other.dbEngineType
				&& this.description == other.description;
		}
	}
}
