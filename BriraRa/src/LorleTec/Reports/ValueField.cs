using System;
using System.Globalization;
using System.Xml.Linq;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    /// <summary>
    /// A field that prints a value as text. Its child elements are its properties:
    /// &lt;location x y width height/&gt;, &lt;font name size style/&gt; (style as FontStyle names,
    /// e.g. "Bold, Italic"), &lt;color value="AARRGGBB"/&gt;, &lt;format value="#,##0.00"/&gt; and
    /// &lt;alignment value="Left|Right|Center|Near"/&gt;; subclasses add their own.
    /// </summary>
    public abstract class ValueField : Field
    {
        protected Rectangle location;
        protected Font font = new Font("Helvetica", 10, FontStyle.Regular);
        protected Color color = Color.FromArgb(0xFF000000);
        protected string format = "";

        public ValueField(Section parentSection) : base(parentSection) { }

        public StringAlignment Alignment { get; set; }

        protected abstract object GetValue(IStorage storage, bool convertNullToDefault);

        /// <summary>
        /// Null prints nothing; the format applies to values that take one (numbers, dates).
        /// </summary>
        protected virtual string FormatValue(object value)
        {
            if (value is null)
                return "";
            if (!string.IsNullOrEmpty(format) && value is IFormattable formattable)
                return formattable.ToString(format, null);
            return value.ToString();
        }

        /// <summary>
        /// Returns false for an element this field does not know.
        /// </summary>
        protected virtual bool LoadProperty(XElement property)
        {
            switch (property.Name.LocalName.ToLower())
            {
                case "location":
                    location = new Rectangle(int.Parse(Shared.AttributeValue(property, "x")), int.Parse(Shared.AttributeValue(property, "y")),
                        int.Parse(Shared.AttributeValue(property, "width")), int.Parse(Shared.AttributeValue(property, "height")));
                    break;
                case "font":
                    font = new Font(Shared.AttributeValue(property, "name"), float.Parse(Shared.AttributeValue(property, "size"), CultureInfo.InvariantCulture),
                        (FontStyle)Enum.Parse(typeof(FontStyle), Shared.AttributeValue(property, "style", FontStyle.Regular.ToString()), true));
                    break;
                case "color":
                    color = Color.FromArgb(uint.Parse(Shared.AttributeValue(property, "value"), NumberStyles.HexNumber));
                    break;
                case "format":
                    format = Shared.AttributeValue(property, "value");
                    break;
                case "alignment":
                    Alignment = (StringAlignment)Enum.Parse(typeof(StringAlignment), Shared.AttributeValue(property, "value"), true);
                    break;
                default:
                    return false;
            }
            return true;
        }

        protected override void LoadField(XElement node)
        {
            try
            {
                foreach (var xe in node.Elements())
                {
                    if (!LoadProperty(xe))
                        throw new InvalidPropertyException(xe.Name.LocalName.ToLower());
                }
            }
            catch (Exception ex)
            {
                throw new FieldLoadException("errore nel caricamento delle proprietà del campo", this, ex);
            }
        }

        /// <summary>
        /// Only Y is offset by the section's top, as for the other fields.
        /// </summary>
        protected override void RenderField(IRender engine, IStorage storage)
        {
            Rectangle rect = new Rectangle(location.X, location.Y + parentSection.Location.Y, location.Width, location.Height);
            engine.DrawString(FormatValue(GetValue(storage, false)), font, color, rect, Alignment);
        }
    }
}
