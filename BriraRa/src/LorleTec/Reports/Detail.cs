/*
 * A report section that optionally holds a group and takes its row height from the inherited
 * section height when loaded.
 */
using System.Xml.Linq;

namespace LorleTec.Reports

{
    class Detail : Section
    {
        int rowheight;
        protected Group group;

        /// <summary>
        /// Leaves the group null.
        /// </summary>
        public Detail(Report report) : this(report, null) { }

        public Detail(Report report, Group group)
            : base(report)
        {
            this.group = group;
        }

        public int RowHeight
        {
            get { return rowheight; }
        }

        public int AbsY
        {
            get { return location.Y; }
        }

        protected override void LoadSection(XElement node)
        {
            // RowHeight reads zero until this has run.
            rowheight = height;
        }

    }
}
