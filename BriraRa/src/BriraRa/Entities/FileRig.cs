/*
 * A file record that carries an article code, a description and a stored path, persisted under the
 * name Url and keyed by company, code and id. Setting FullUrl recomputes the public Url, a
 * lowercase relative path with platform separators. Url is read-only and changes only through
 * FullUrl.
 */
using One.Common.Entities;
using One.Core.Data;
using System;
using System.IO;

namespace BriraRa.Entities
{
    public class FileRig : OneEntity
    {
        string fullUrl;
        string url;

        public FileRig() : this(new FileRigKey()) { }

        public FileRig(FileRigKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public FileRigKey Key { get; protected set; }

        [DataProperty]
        internal string CodArt { get; set; }

        /// <summary>
        /// When SetAndNotifyIfChanged reports a change, the derived url field is recomputed, so Url
        /// stays null until FullUrl has been set.
        /// </summary>
        [DataProperty("Url")]
        protected internal string FullUrl
        {
            get
            {
                return this.fullUrl;
            }
            set
            {
                if (this.SetAndNotifyIfChanged(ref this.fullUrl, value))
                {
                    this.url = FullToRelativeLocalPath(fullUrl);
                }
            }
        }

        [DataProperty]
        public string Des { get; set; }

        public string Url
        {
            get { return url; }
        }

        /// <summary>
        /// Drops every colon, strips all leading slashes and backslashes, turns backslashes into
        /// the platform separator and lowercases the result. For example, 'C:\Cat\Img.JPG' becomes
        /// 'c/cat/img.jpg' where the separator is '/'. Null or empty input gives an empty string.
        /// </summary>
        private string FullToRelativeLocalPath(string fileName)
        {
            string retfileName = null;
            if (!string.IsNullOrEmpty(fileName))
            {
                retfileName = fileName;
                retfileName = retfileName.Replace(":", "");

                while ((retfileName.StartsWith("\\")) || (retfileName.StartsWith("/")))
                    retfileName = retfileName.Substring(1);

                retfileName = retfileName.Replace('\\', Path.DirectorySeparatorChar);
            }

            return (retfileName ?? "").ToLower();
        }
    }

    public class FileRigKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty()]
        public string Cod { get; set; }

        [KeyProperty()]
        public int Id { get; set; }

        public FileRigKey()
            : this(0, "", 0)
        {
        }

        /// <summary>
        /// The second argument is stored in Cod and the third in Id.
        /// </summary>
        public FileRigKey(short az, string tipo, int cod)
        {
            this.Az = az;
            this.Cod = tipo;
            this.Id = cod;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileRigKey;
            if (other == null)
            {
                return false;
            }

            // Cod is compared ignoring case, and GetHashCode hashes it ignoring case as well.
            return this.Az == other.Az && this.Id == other.Id && string.Compare(this.Cod, other.Cod, true) == 0;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}-{1}", Az, Id).GetHashCode() ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode(Cod ?? "");
        }
    }
}
