/*
 * An image placed in a rectangle on the page. LoadField reads the target rectangle and the image
 * file name from elements below the field's XML node. RenderField shifts the rectangle down by the
 * parent section's Y and asks the renderer to draw the file into it.
 */
using System;
using System.Xml.Linq;
using LorleTec.Reports.Exceptions;

namespace LorleTec.Reports
{
    class PictureField : Field
    {
        private Rectangle rect;
        private string filename;

        public PictureField(Section parentsection) : base(parentsection) { }

        #region "Proprietà"
        public Rectangle Location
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

        public string FileName
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
            }
        }
        #endregion
        /// <summary>
        /// Walks every descendant and accepts only location and filename, matched case-sensitively.
        /// Any other name or any parse failure is wrapped in a FieldLoadException.
        /// </summary>
        protected override void LoadField(XElement node)
        {

            try
            {
                foreach (var xe in node.Descendants())
                {
                    switch (xe.Name.LocalName)
                    {
                        case "location":
                            rect = new Rectangle(
                                int.Parse(Shared.AttributeValue(xe, "x")),
                                int.Parse(Shared.AttributeValue(xe, "y")),
                                int.Parse(Shared.AttributeValue(xe, "width")),
                                int.Parse(Shared.AttributeValue(xe, "height")));
                            break;

                        case "filename":
                            filename = Shared.AttributeValue(xe, "value");
                            // A relative name is resolved against the directory of the report's
                            // template file, so the parent section and its report must be set
                            // before loading.
                            if (!System.IO.Path.IsPathRooted(filename))
                                filename = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.ParentSection.Report.TemplateFile), filename);
                            break;

                        default:
                            throw new InvalidPropertyException(xe.Name.LocalName.ToLower());

                    }

                }
            }
            catch (Exception ex)
            {

                throw new FieldLoadException("errore nel caricamento delle proprietà del campo", this, ex);
            }
        }

        /// <summary>
        /// Only Y moves: a picture at Y 5 in a section at Y 40 is drawn at Y 45, with X, width and
        /// height unchanged.
        /// </summary>
        protected override void RenderField(IRender engine, IStorage storage)
        {
            Rectangle rect = new Rectangle(this.rect.X, this.rect.Y + this.parentSection.Location.Y, this.rect.Width, this.rect.Height);
            engine.DrawImage(filename, rect);
        }

    }
}
