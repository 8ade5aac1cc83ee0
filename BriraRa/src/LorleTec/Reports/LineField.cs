/*
 * A straight line between two points, drawn with a given width and colour. LoadField fills the
 * points, width and colour from elements below the field's XML node. RenderField shifts both
 * points down by the parent section's vertical position and passes them to the renderer's
 * DrawLine.
 */
using System;
using System.Xml.Linq;
using LorleTec.Reports;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    class LineField : Field
    {
        private Point pt1;
        private Point pt2;
        private float width;
        private Color color;

        public LineField(Section parentsection) : base(parentsection) { }


        #region "Proprietà"
        public Point Point1
        {
            get
            {
                return pt1;
            }

            set
            {
                pt1 = value;
            }
        }

        public Point Point2
        {
            get
            {
                return pt2;
            }

            set
            {
                pt2 = value;
            }
        }

        public float Width
        {
            get
            {
                return width;
            }

            set
            {
                width = value;
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }

            set
            {
                color = value;
            }
        }

        #endregion

        #region "Private methods"
        /// <summary>
        /// Walks every descendant, not just the direct children, and each one must be named width,
        /// color, point1 or point2, matched case-sensitively. A missing element leaves its value at
        /// the default, and a repeated one overwrites the earlier value.
        /// </summary>
        protected override void LoadField(XElement node)
        {
            try
            {
                foreach (var xe in node.Descendants())
                {
                    switch (xe.Name.LocalName)
                    {
                        case "width":
                            // The width is parsed with the invariant culture's decimal separator.
                            width = float.Parse(Shared.AttributeValue(xe, "value"), System.Globalization.CultureInfo.InvariantCulture);
                            break;

                        case "color":
                            // The value is read as hexadecimal without a prefix, so "FF0000FF"
                            // gives A 0xFF, R 0, G 0 and B 0xFF.
                            color = Color.FromArgb(uint.Parse(Shared.AttributeValue(xe, "value"), System.Globalization.NumberStyles.HexNumber));
                            break;

                        case "point1":
                            // The coordinates are integers parsed with the current culture.
                            pt1 = new Point(int.Parse(Shared.AttributeValue(xe, "x")), int.Parse(Shared.AttributeValue(xe, "y")));
                            break;

                        case "point2":
                            pt2 = new Point(int.Parse(Shared.AttributeValue(xe, "x")), int.Parse(Shared.AttributeValue(xe, "y")));
                            break;

                        default:
                            // An unknown element name stops loading and is reported in lower case.
                            throw new InvalidPropertyException(xe.Name.LocalName.ToLower());

                    }

                }
            }
            catch (Exception ex)
            {

                // Any name or parse error is wrapped in a FieldLoadException that carries this
                // field.
                throw new FieldLoadException("errore nel caricamento delle proprietà del campo", this, ex);
            }
        }


        /// <summary>
        /// Only Y is offset. A point at (10, 5) in a section at Y 40 is drawn at (10, 45), and X is
        /// passed unchanged.
        /// </summary>
        protected override void RenderField(IRender engine, IStorage storage)
        {
            Point pt1 = new Point(this.pt1.X, this.pt1.Y + this.parentSection.Location.Y);
            Point pt2 = new Point(this.pt2.X, this.pt2.Y + this.parentSection.Location.Y);
            engine.DrawLine(width, color, pt1, pt2);
        }
        #endregion
    }
}
