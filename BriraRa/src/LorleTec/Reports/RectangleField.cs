/*
 * A rectangle with a line width and colour. LoadField reads its position, size, line width and
 * colour from elements below the field's XML node. RenderField shifts the rectangle by the parent
 * section's Y and passes it to the renderer's DrawRectangle.
 */
using System;
using System.Xml.Linq;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    class RectangleField : Field
    {
        private Rectangle rect;
        private float width;
        private Color color;

        public RectangleField(Section parentsection) : base(parentsection) { }

        #region "Proprietà"
        public Rectangle Rectangle
        {
            get
            {
                return rect;
            }

            set
            {
                rect = value;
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

        #region "Public Methods"
        /// <summary>
        /// Walks every descendant and accepts width, color and location, matched case-sensitively.
        /// A later duplicate overwrites an earlier one, and a missing element keeps its default
        /// value.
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
                            // The value is hexadecimal without a prefix, so "FF00FF00" gives A
                            // 0xFF, R 0, G 0xFF and B 0.
                            color = Color.FromArgb(uint.Parse(Shared.AttributeValue(xe, "value"), System.Globalization.NumberStyles.HexNumber));
                            break;

                        case "location":
                            // Location takes four integers, x, y, width and height, all parsed
                            // with the current culture.
                            rect = new Rectangle(int.Parse(Shared.AttributeValue(xe, "x")), int.Parse(Shared.AttributeValue(xe, "y")), int.Parse(Shared.AttributeValue(xe, "width")), int.Parse(Shared.AttributeValue(xe, "height")));
                            break;

                        default:
                            // An unknown element name is reported in lower case.
                            throw new InvalidPropertyException(xe.Name.LocalName.ToLower());
                    }

                }
            }
            catch (Exception ex)
            {

                // Unlike the line and picture fields, errors here are wrapped in a plain
                // Exception, so handlers looking for FieldLoadException will not see them.
                throw new Exception("Errore nel caricamento delle propietà del campo", ex);
            }
        }


        /// <summary>
        /// A rectangle at Y 5 in a section at Y 40 goes to the renderer at Y 45, with X and size
        /// unchanged.
        /// </summary>
        protected override void RenderField(IRender engine, IStorage storage)
        {
            Rectangle rect = new Rectangle(this.rect.X, this.rect.Y + this.parentSection.Location.Y, this.rect.Width, this.rect.Height);
            engine.DrawRectangle(width, color, rect);
        }
        #endregion
    }
}
