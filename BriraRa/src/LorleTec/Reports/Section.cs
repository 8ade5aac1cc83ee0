/*
 * Base for each report band: it holds a band's name, type, height, position, omit rules and
 * page-break flag, loads them and its fields from an XML element, and draws its visible fields.
 * Load reads the standard attributes first, then calls the LoadSection hook so subclasses can read
 * or override values, then builds one field object per nested field element. Report positions a
 * section through Location, calls Render and reads PrintedHeight afterwards to advance. SubDetail
 * is a Detail band that borrows its height from a parent section and also reads a table name,
 * filter and sort.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Linq;

namespace LorleTec.Reports
{
    public abstract class Section : IDrawable, IEnumerable, IPersistable
    {
        protected string name;
        protected SectionType type;
        protected Report report;
        protected int height;
        /// <summary>
        /// Height used by the last render when non-zero; 0 means fall back to height.
        /// </summary>
        protected int printedHeight;
        protected Point location;
        protected DrawableOmit omit;
        /// <summary>
        /// Formula text consulted only when omit is Formula; empty otherwise.
        /// </summary>
        protected string omitFormula = "";
        /// <summary>
        /// When set, Report ends the page right after drawing this section.
        /// </summary>
        protected bool newPageAfter;

        public Section(Report report)
        {
            this.report = report;
        }

        #region Sect. Setup

        public string Name { get { return name; } }
        public SectionType Type { get { return type; } }
       
        public DrawableOmit Omit
        {
            get { return omit; }
            set { this.omit = value; }
        }
        public string OmitFormula
        {
            get { return omitFormula; }
            set { omitFormula  = value ;}
        }
        public Report Report
        {
            get { return report; }
            set { report = value; }
        }
        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        /// <summary>
        /// Returns printedHeight when non-zero and height otherwise, e.g. height 40 with nothing
        /// set reports 40; Report resets it to 0 after each top-down placement.
        /// </summary>
        public int PrintedHeight
        {
            get
            {
                if (this.printedHeight != 0)
                {
                    return this.printedHeight;
                }
                else
                {
                    return this.height;
                }
            }
            set
            {
                printedHeight = value;
            }
        }

        public virtual Point Location
        {
            get { return location; }
            set { location = value; }
        }

        public bool NewPageAfter
        {
            get { return newPageAfter; }
            set { newPageAfter = value; }
        }

       
        #endregion

        #region IPersistable

        /// <summary>
        /// Hook run by Load after the standard attributes are read and before fields are loaded;
        /// the base does nothing.
        /// </summary>
        protected virtual void LoadSection(XElement node)
        {
        }

        #endregion

        #region IDrawable Members
       
        /// <summary>
        /// Visibility comes from the omit setting, its formula and the storage's first-page and
        /// last-page flags.
        /// </summary>
        public  virtual bool IsVisible(IStorage storage )
        {
            return Shared.CalculateObjectVisibility(omit, omitFormula, storage.IsFirstPage, storage.IsLastPage);
        }

        /// <summary>
        /// Draws each visible field in list order and returns false whether or not anything was
        /// drawn.
        /// </summary>
        public virtual bool Render(IRender engine, IStorage storage)
        {
            try
            {
                foreach (IDrawable f in fields)
                {
                    if (f.IsVisible(storage))
                    {
                        f.Render(engine, storage);
                    }
                }
                return false;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Filled by Load in document order; this is also what enumerating the section yields.
        /// </summary>
        protected List<IPersistable> fields = new List<IPersistable>();
       
        public IEnumerator GetEnumerator()
        {
          return  fields.GetEnumerator();
        }

        #endregion

        #region IPersistable Members

        /// <summary>
        /// Errors while reading the standard attributes surface as an ArgumentException, and errors
        /// in fields are wrapped with the section name. height must parse as an integer, and
        /// new-page-after defaults to false.
        /// </summary>
        public void Load(XElement node)
        {
            //--- attributi standard
            try
            {
                this.name = Shared.AttributeValue(node, "name");
                this.type = (SectionType)Enum.Parse(typeof(SectionType), Shared.AttributeValue(node, "type").ToLower(), true);
                this.height = int.Parse(Shared.AttributeValue(node, "height"));
                // A missing omit attribute means Never; when it deserializes to Formula, the
                // attribute's own text is kept as the formula.
                omit = Shared.DeSerializeDrawableOmit(Shared.AttributeValue(node, "omit", DrawableOmit.Never.ToString()));
                if (omit == DrawableOmit.Formula)
                {
                    omitFormula = Shared.AttributeValue(node, "omit","");
                }
                else omitFormula = "";

                this.newPageAfter = bool.Parse(Shared.AttributeValue(node, "new-page-after", "false"));

            }
            catch (Exception e)
            {
                throw new ArgumentException("Proprietà Name o Type mancante", e);
            }

            LoadSection(node);

            //--- campi variabili
            try
            {
                // Descendants matches field elements at any depth, not only direct children.
                foreach (var field in node.Descendants("field"))
                {
                    IPersistable p = null;
                    FieldType t = FieldType.Undefined;
                    try
                    {
                        // The field type is parsed case-insensitively; an unknown name fails with
                        // the offending value.
                        t = (FieldType)Enum.Parse(typeof(FieldType), Shared.AttributeValue(field, "type").ToLower(), true);
                    }
                    catch (Exception)
                    {

                        throw new Exception(string.Format("Tipo campo non valido {0}", Shared.AttributeValue(field, "type").ToLower()));
                    }
                    switch (t)
                    {
                        case FieldType.Text:
                            p = new TextField(this);
                            break;
                        case FieldType.Data:
                            p = new DataField(this);
                            break;
                        case FieldType.Line:
                            p = new LineField(this);
                            break;
                        case FieldType.Rectangle:
                            p = new RectangleField(this);
                            break;
                        case FieldType.Picture:
                            p = new PictureField(this);
                            break;
                        case FieldType.PageNumber:
                            p = new PageNumberField(this);
                            break;
                        case FieldType.PrintingDateTime:
                            p = new PrintingDateTimeField(this);
                            break;
                        case FieldType.Formula:
                            p = new FormulaField(this);
                            break;
                        case FieldType.Total:
                            p = new TotalField(this);
                            break;
                        case FieldType.SubReport:
                            p = new SubReportField(this);
                            break;
                        default:
                            break;

                    }
                    // Each field loads its own attributes, then joins the list in document order.
                    p.Load(field);
                    fields.Add(p);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Errore durante il caricamento dei campi della sezione: {0}", name), e);
            }
        }

        #endregion
    }


    /// <summary>
    /// A detail band tied to a parent section whose height it takes over.
    /// </summary>
    class SubDetail : Detail
    {
        public string RowTableName { get; protected set; }
        public string RowFilter { get; protected set; }
        public string RowSort { get; protected set; }
        public SubDetail(Report report, Section parent)
            : base(report)
        {
            this.parent = parent;

        }
       
        Section parent;
        
        /// <summary>
        /// Runs after Load has already read height, so the parent's height replaces the section's
        /// own height attribute: a parent 30 high makes this band 30 high whatever its XML says.
        /// Failures reading the row attributes surface as ArgumentException.
        /// </summary>
        protected override void LoadSection(XElement node)
        {
            this.Height = parent.Height;
            try
            {
                RowTableName = Shared.AttributeValue(node, "tablename");
                RowFilter = Shared.AttributeValue(node, "filter");
                RowSort = Shared.AttributeValue(node, "sort");
            }
            catch (Exception e)
            {
                throw new ArgumentException("Proprietà Name o Type mancante", e);
            }
            base.LoadSection(node);
        }
    }
}
