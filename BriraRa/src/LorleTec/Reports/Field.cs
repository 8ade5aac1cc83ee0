/*
 * Base for every report element that is loaded from an XML node and drawn on a page. Load reads
 * the shared attributes (name, type and omit mode) and then hands the node to the subclass through
 * LoadField. Render checks that a parent section is set and then leaves the drawing to the
 * subclass's RenderField. IsVisible passes the omit mode, its formula and the storage's first-page
 * and last-page flags to Shared.CalculateObjectVisibility.
 */
using System;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    public abstract class Field : IPersistable, IDrawable
    {
        protected string name;
        protected FieldType type;
        protected string omitFormula = "";
        protected Section parentSection;
        protected DrawableOmit omit;

        public Field(Section parentSection)
        {
            this.parentSection = parentSection;
        }


        #region "Properties"

        public string Name
        {
            get { return name; }
        }

        public FieldType Type
        {
            get { return type; }
        }

        public DrawableOmit Omit
        {
            get
            {
                return omit;
            }
            set
            {
                omit = value;
            }
        }

        public string OmitFormula
        {
            get
            {
                return omitFormula;
            }

            set
            {
                omitFormula = value;
            }
        }

        public Section ParentSection
        {
            get
            {
                return parentSection;
            }
            set
            {
                parentSection = value;
            }
        }

        #endregion

        #region "Private methods"

        protected virtual void LoadField(XElement node)
        {

        }

        protected abstract void RenderField(IRender engine, IStorage storage);
        #endregion

        #region IDrawable Membri di

        /// <summary>
        /// The type attribute is matched case-insensitively against FieldType. A missing omit
        /// attribute falls back to the name of DrawableOmit.Never.
        /// </summary>
        public void Load(XElement node)
        {
            try
            {
                name = Shared.AttributeValue(node, "name");
                type = (FieldType)Enum.Parse(typeof(FieldType), Shared.AttributeValue(node, "type").ToLower(), true);
                omit = Shared.DeSerializeDrawableOmit(Shared.AttributeValue(node, "omit", DrawableOmit.Never.ToString()));
                // The formula text is kept only in Formula mode; any other mode resets it to
                // empty.
                if (omit == DrawableOmit.Formula)
                {
                    omitFormula = Shared.AttributeValue(node, "omit", "");
                }
                else
                {
                    omitFormula = "";
                }
            }
            catch (Exception ex)
            {
                // Any failure reading name, type or omit, such as an unknown type name, surfaces
                // as an ArgumentOutOfRangeException that carries the inner exception's text.
                throw new ArgumentOutOfRangeException("Proprietà Name o Type mancante", ex.ToString());
            }

            // LoadField runs outside the try block, so a subclass's loading errors are not
            // rewrapped here.
            LoadField(node);
        }

        public virtual bool IsVisible(IStorage storage)
        {
            return Shared.CalculateObjectVisibility(omit, omitFormula, storage.IsFirstPage, storage.IsLastPage);
        }

        /// <summary>
        /// Throws when no parent section is set, because subclasses offset their position by it.
        /// Otherwise it draws and returns false every time.
        /// </summary>
        public bool Render(IRender engine, IStorage storage)
        {
            if (parentSection is null)
            {
                throw new Exception("Parent section non specificata");
            }
            RenderField(engine, storage);
            return false;
        }


        #endregion
    }
}
