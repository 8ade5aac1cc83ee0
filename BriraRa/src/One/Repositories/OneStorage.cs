using One.Common.Data;
using One.Core.Data;

namespace One.Repositories
{
    /// <summary>
    /// The app's database: a LocalStorage that also knows the company (CodAz) whose data the
    /// repositories built on it read and write.
    /// </summary>
    public class OneStorage : LocalStorage
    {
        public OneStorage(DataProvider provider, string filename) : base(provider, filename) { }

        public short CodAz { get; set; }
    }
}
