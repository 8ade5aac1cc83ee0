/*
 * Lays out a report one page at a time from an XML template. Load builds the sections, groups,
 * running totals and subreport definitions. RenderInitialize must run next: it resets group and
 * total state and flattens group headers and footers into ordered lists. Render is then called
 * once per page. It draws report and page headers downward from the top margin, runs a
 * group-header/detail/group-footer state machine over the records, and draws page and report
 * footers upward from the bottom margin. contextState carries the position in that state machine
 * from one Render call to the next, and Render's return value says whether another page is needed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace LorleTec.Reports
{
  public class Report : IDrawable, IPersistable
    {
        /// <summary>
        /// Doubles as the subreport name that GetSubReportDefinition matches against.
        /// </summary>
        private string templateFile;
        private string paperName;
        private int pageheight;
        private int pagewidth;
        private int margleft;
        private int margright;
        private int margtop;
        private int margbottom;
        private bool landscape;
        private int fixheight;
        /// <summary>
        /// Non-detail sections in document order; the detail section is kept apart in detail.
        /// </summary>
        private List<Section> sections;
        private DrawableOmit omit;
        private List<Group> groups;
        /// <summary>
        /// All totals, including RunningTotal instances, evaluated once per detail record.
        /// </summary>
        internal List<Total> totals;
        internal Section detail;
        /// <summary>
        /// Built by RenderInitialize; holds the detail section, or nothing when the template has
        /// none, in which case Render draws no records.
        /// </summary>
        private List<Section> detailsToRender;
        /// <summary>
        /// Group headers flattened parent-first; groupFooters below is flattened innermost-first,
        /// both by RenderInitialize.
        /// </summary>
        private List<Section> groupHeaders;
        private List<Section> groupFooters;
        /// <summary>
        /// Subreport definitions loaded from XML, looked up by name through GetSubReportDefinition.
        /// </summary>
        private List<Report> subReports;

        /// <summary>
        /// Carries the render position between successive Render calls; replaced on each
        /// RenderInitialize.
        /// </summary>
        private RenderContextState contextState = new RenderContextState();

        public Report()
        {
            groups = new List<Group>();
            totals = new List<Total>();
            sections = new List<Section>();
            subReports = new List<Report>();
        }
        /// <summary>
        /// Returns the first subreport whose TemplateFile equals the name under string.Compare's
        /// default culture-sensitive, case-sensitive comparison, or null when none matches.
        /// </summary>
        internal Report GetSubReportDefinition(string subReportName)
        {
            if (subReports == null)
            {
                return null;
            }

            return subReports.FirstOrDefault(item => string.Compare(item.TemplateFile, subReportName) == 0);
        }

        /// <summary>
        /// Stores the template name after the parameterless constructor has created every list
        /// empty.
        /// </summary>
        public Report(string templateFile)
            : this()
        {
            this.templateFile = templateFile;
        }

      
        public string TemplateFile
        {
            get { return templateFile; }
            set { templateFile = value; }
        }

        internal void RenderInitialize(IStorage storage)
        {
            RenderInitialize(storage, 0);
        }
        /// <summary>
        /// Must run before the first Render: it replaces the render state, resets each group,
        /// rebuilds the header, detail and footer lists and resets every total. startY shifts the
        /// top of every page drawn until the next call, e.g. startY 200 with a top margin of 50
        /// starts drawing at 250.
        /// </summary>
        internal void RenderInitialize(IStorage storage, int startY)
        {
            contextState = new RenderContextState();
            contextState.StartY = startY;
            foreach (Group group in groups)
            {
                group.ResetState(storage);
            }

            detailsToRender = new List<Section>();

            //--- inizializza le intestazioni/piè di pagina, se molto più intelligente modificare dinamicamente gli elenchi a seconda delle necessità
            groupHeaders = new List<Section>();
            groupFooters = new List<Section>();

            //--- inserisci sempre le letture ---//
            foreach (Group group in groups)
            {
                IList<Section> s = GetAllGroupHeaders(group);
                groupHeaders.AddRange(s);
            }
            if (detail != null)
            {
                detailsToRender.Add(detail);
            }
            // Footers come out child before parent, B's then A's for the same tree, so inner
            // groups close first.
            foreach (Group group in groups)
            {
                IList<Section> s = GetAllGroupFootersReversed(group);
                groupFooters.AddRange(s);
            }
            foreach (Total total in totals)
            {
                total.Reset();
            }
        }
        /// <summary>
        /// Visits every group in the tree, each subgroup before its parent.
        /// </summary>
        void ForEachGroup(Action<Group> action)
        {
            foreach (Group group in groups)
            {
                ForEachSubGroup(group, action);
            }
        }
        void ForEachSubGroup(Group group, Action<Group> action)
        {
            foreach (var subGroup in group.Groups)
            {
                ForEachSubGroup(subGroup, action);
            }
            action(group);
        }

        /// <summary>
        /// Pre-order walk: the root's headers, then each subgroup's headers, recursively.
        /// </summary>
        IList<Section> GetAllGroupHeaders(Group root)
        {
            List<Section> result = new List<Section>();
            result.AddRange(root.GroupHeaders);
            foreach (Group group in root.Groups)
            {
                result.AddRange(GetAllGroupHeaders(group));
            }
            return result;
        }
        /// <summary>
        /// Post-order walk: each subgroup's footers, recursively, then the root's own footers.
        /// </summary>
        IList<Section> GetAllGroupFootersReversed(Group root)
        {
            List<Section> result = new List<Section>();

            foreach (Group group in root.Groups)
            {
                result.AddRange(GetAllGroupFootersReversed(group));
            }
            result.AddRange(root.GroupFooters);

            return result;
        }

        #region IDrawable Members

        public DrawableOmit Omit
        {
            get { return omit; }
            set { throw new NotImplementedException("Omit non è implementata per il tipo Report"); }
        }
        public int FixHeight
        {
            get { return fixheight; }
        }
        #endregion

        #region Sect. Setup

        //--- impostazioni report ------------------//

        public string PaperName
        {
            get { return paperName; }
            set { paperName = value; }
        }
        public int PageHeight
        {
            get { return pageheight; }
            set { pageheight = value; }
        }
        public int PageWidth
        {
            get { return pagewidth; }
            set { pagewidth = value; }
        }
        public int MarginLeft
        {
            get { return margleft; }
            set { margleft = value; }
        }
        public int MarginRight
        {
            get { return margright; }
            set { margright = value; }
        }
        public int MarginTop
        {
            get { return margtop; }
            set { margtop = value; }
        }
        public int MarginBottom
        {
            get { return margbottom; }
            set { margbottom = value; }
        }
        public bool Landscape
        {
            get { return landscape; }
            set { landscape = value; }
        }
      
        /// <summary>
        /// Exposes only the non-detail sections; the detail section is not included.
        /// </summary>
        public IEnumerable<Section> Sections
        {
            get
            {
                return sections;
            }
        }

        public bool IsSubreport { get; private set; }

        #endregion

        /// <summary>
        /// Bottom of what the last Render drew, raised to the bottom-margin line when any footer
        /// was drawn; 0 when no state exists.
        /// </summary>
        internal int PrintedY
        {
            get
            {
                if (contextState != null)
                {
                    return contextState.EndY;
                }
                else return 0;
            }
        }

        #region IDrawable Members

        /// <summary>
        /// A report has no omit formula, so visibility depends only on the Omit setting and the
        /// first/last page flags.
        /// </summary>
        public virtual bool IsVisible(IStorage storage)
        {
            return Shared.CalculateObjectVisibility(omit, "", storage.IsFirstPage, storage.IsLastPage);
        }

        #endregion

        /// <summary>
        /// Draws one page and returns true while another page is needed. Example: page height 1000
        /// with margins 50 and 50 gives 900 available, top at 50 plus StartY, and the footer line
        /// at 950.
        /// </summary>
        public bool Render(IRender engine, IStorage storage)
        {
            int availableHeight = pageheight - margtop - margbottom;
            int top = contextState.StartY + margtop;
            int footer_top = pageheight - margbottom;

            // A non-positive usable height means the margins consume the page, so it fails before
            // anything is drawn.
            if (availableHeight <= 0)
            {
                throw new Exception(string.Format("Formato di carta errato, altezza pagina disponibile {0}", availableHeight));
            }

            // The report header only goes on the first page, above the page headers.
            if (storage.IsFirstPage)
                RenderSectionsTopToDown(sections.Where(section => section.Type == SectionType.Report_Header), engine, storage, ref top, ref availableHeight);

            RenderSectionsTopToDown(sections.Where(section => section.Type == SectionType.Page_Header), engine, storage, ref top, ref availableHeight);

            // Room for visible page footers is reserved up front, judged with both the first-page
            // and last-page flags set. E.g. 800 left after a 100-high page header, minus a 50-high
            // footer, leaves 750.
            availableHeight -= sections.Sum(section => section.Type == SectionType.Page_Footer && Shared.CalculateObjectVisibility(section.Omit, section.OmitFormula, true, true) ? section.Height : 0);

            // Group headers, group footers and visible report footers are counted as if they all
            // print on this page, to estimate how many detail records fit.
            int alwaysPrintedHeight = groupHeaders.Sum(item => item.Height) + groupFooters.Sum(item => item.Height);
            int detailHeight = detailsToRender.Sum(item => item.Height);
            foreach (Section section in sections.Where(section => section.Type == SectionType.Report_Footer))
            {
                if (Shared.CalculateObjectVisibility(section.Omit, section.OmitFormula, true, true))
                {
                    alwaysPrintedHeight += section.Height;
                }
            }

            if (this.IsSubreport)
            {
                availableHeight = int.MaxValue;
            }
            // Example: 750 available, 100 of group sections and a 50-high detail give
            // floor(650/50) = 13 records, so IsLastPage becomes true when the current index plus
            // 13 reaches the record count. For a subreport the available height is int.MaxValue,
            // so the detail loop runs until records end.
            int maxRecordsPerPage = (int)Math.Floor((double)(availableHeight - alwaysPrintedHeight) / detailHeight);

            storage.IsLastPage = (storage.CurrentRecordIndex + maxRecordsPerPage) >= storage.RecordCount;
            if (detailsToRender.Count > 0)
            {
                // One detail height is taken off before the loop, so that last strip of the page
                // is never filled by group or detail sections.
                availableHeight -= detail.Height;
                // Each pass advances one step of the header, detail, footer cycle for the current
                // record. It ends when a section does not fit or asks for a new page (both set
                // availableHeight to 0), or when records run out.
                while (availableHeight > 0 && storage.HasMoreRecords)
                {
                    switch (contextState.CurrentState)
                    {
                        case RenderState.PrintingHeaders:
                            // When a group key changed, running totals bound to that group restart
                            // before headers are drawn; the walk covers nested groups, innermost
                            // first.
                            ForEachGroup(group =>
                            {
                                if (group.IsChanged)
                                {
                                    foreach (var total in totals)
                                    {
                                        var rt = total as RunningTotal;
                                        if (rt != null)
                                        {
                                            if (rt.Group == group)
                                            {
                                                rt.Reset();
                                            }
                                        }
                                    }
                                }
                            });
                            // Resumes from the header index saved on an earlier page if that page
                            // ran out of room midway; each header is drawn only when its IsVisible
                            // allows.
                            int nextRender = RenderSectionsInDetailSection(this.groupHeaders, contextState.RestartRenderFromSectionIndex, engine, storage, ref top, ref availableHeight);
                            if (nextRender == this.groupHeaders.Count)
                            {
                                //--- se ho fatto il rendering di tutti i campi di tipo header sposto il tipo di stampa in dettaglio
                                contextState.RestartRenderFromSectionIndex = 0;
                                contextState.CurrentState = RenderState.PrintingDetails;
                            }
                            else
                            {
                                contextState.RestartRenderFromSectionIndex = nextRender;
                            }
                            break;
                        // Footers are drawn with the cursor on the group's last record. Once all
                        // are done the cursor moves forward again and the cycle restarts with
                        // headers for the new record.
                        case RenderState.PrintingFooters:
                            nextRender = RenderSectionsInDetailSection(groupFooters, contextState.RestartRenderFromSectionIndex, engine, storage, ref top, ref availableHeight);
                            if (nextRender == this.groupFooters.Count)
                            {
                                //--- se ho fatto il rendering di tutti i campi di tipo footer sposto il tipo di stampa a header
                                contextState.RestartRenderFromSectionIndex = 0;
                                contextState.CurrentState = RenderState.PrintingHeaders;
                                storage.NextRecord();
                            }
                            else
                            {
                                contextState.RestartRenderFromSectionIndex = nextRender;
                            }
                            break;
                        case RenderState.PrintingDetails:
                            // SameRecord means this record's detail sections were split over a
                            // page break, so its totals were already accumulated and must not be
                            // counted twice.
                            if (contextState.SameRecord)
                            {
                                contextState.SameRecord = false;
                            }
                            else
                            {
                                EvaluateRunningTotals(storage);
                            }
                            nextRender = RenderSectionsInDetailSection(detailsToRender, contextState.RestartRenderFromSectionIndex, engine, storage, ref top, ref availableHeight);
                            // With the detail complete, the cursor moves on and top-level group
                            // keys are refreshed so the next record's group changes can be
                            // detected.
                            if (nextRender == detailsToRender.Count)
                            {
                                contextState.RestartRenderFromSectionIndex = 0;
                                storage.NextRecord();
                                foreach (Group group in groups)
                                {
                                    group.UpdateGroupKey(storage);
                                }
                                //--- controlla che il nuovo record non cambi una delle chiavi di gruppo, in tal caso posso anticipare il rendering dei
                                //--- footer.
                                if (storage.HasMoreRecords)
                                {
                                    // A changed footer key in any group, or in any group nested in
                                    // it, switches to footers; the check stops at the first hit.
                                    foreach (Group group in groups)
                                    {
                                        if (contextState.CurrentState != RenderState.PrintingFooters)
                                        {
                                            if (HasGroupFooterChanged(group))
                                            {
                                                contextState.CurrentState = RenderState.PrintingFooters;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // After the final record every footer must close.
                                    contextState.CurrentState = RenderState.PrintingFooters;
                                }
                                if (contextState.CurrentState == RenderState.PrintingFooters)
                                {
                                    // Steps back one record so the footers see the record that
                                    // ended the group; the footers branch calls NextRecord when it
                                    // finishes, returning to the new record.
                                    storage.PrevRecord();
                                }
                            }
                            else
                            {
                                // Part of the detail did not fit: the next page resumes at this
                                // section without re-evaluating totals.
                                contextState.RestartRenderFromSectionIndex = nextRender;
                                contextState.SameRecord = true;
                            }
                            break;
                    }
                }
            }

           // EndY records how far the body reached, before footers are considered.
           contextState.EndY = top;

            int renderedFooters = 0;
            int footerStart = footer_top;
            // Page footers are placed bottom-up in reverse declaration order, so they keep their
            // declared top-to-bottom order: with footers A then B, B sits against the bottom
            // margin and A directly above it.
            renderedFooters += RenderSectionsDownToTop(sections.Where(section => section.Type == SectionType.Page_Footer).Reverse(), engine, storage, ref footer_top, ref availableHeight);
            // Records ran out before the estimate marked the last page. The report footers are
            // added here only when their full height fits, and IsLastPage is then set; otherwise
            // IsLastPage stays false and the return value asks for another page.
            if ((! storage.HasMoreRecords) && (! storage.IsLastPage))
            {
                var reportFooterSections = sections.Where(section => section.Type == SectionType.Report_Footer);
                if ((reportFooterSections.Sum(section => section.Height)) <= availableHeight)
                {
                    storage.IsLastPage = true;
                    renderedFooters += this.RenderSectionsDownToTop(reportFooterSections, engine, storage, ref footer_top, ref availableHeight);
                }
            }
            else if (storage.IsLastPage)
            {
                var reportFooterSections = sections.Where(section => section.Type == SectionType.Report_Footer);
                // A report footer that no longer fits (the details filled the page, or the last
                // section asked for a new page) goes on a page of its own; while records remain, it
                // waits for the page that ends them.
                if (reportFooterSections.Any() && (storage.HasMoreRecords || reportFooterSections.Sum(section => section.Height) > availableHeight))
                    storage.IsLastPage = false;
                else
                    renderedFooters += this.RenderSectionsDownToTop(reportFooterSections, engine, storage, ref footer_top, ref availableHeight);
            }
            // When any footer was drawn, EndY is raised to the bottom-margin line, e.g. 950 in the
            // example above.
            if (renderedFooters > 0 && footerStart > contextState.EndY)
            {
                contextState.EndY = footerStart;
            }
            // True asks the caller to render another page.
            return storage.HasMoreRecords || (!storage.IsLastPage);
        }
        /// <summary>
        /// Each total evaluates against the current record; Render calls this once per record as
        /// its detail starts.
        /// </summary>
        private void EvaluateRunningTotals(IStorage storage)
        {
            foreach (Total total in totals)
            {
                total.Evaluate(storage);
            }
        }

        /// <summary>
        /// Draws sections from startFromSectionIndex in order and returns the index to resume from;
        /// returning Count means all were handled. Invisible sections are skipped and count as
        /// done. Example: headers of height 40, 30 (invisible) and 60 with 50 available draw the
        /// first, skip the second and return 2, with availableHeight forced to 0.
        /// </summary>
        int RenderSectionsInDetailSection(List<Section> sectionsToRender, int startFromSectionIndex, IRender engine, IStorage storage, ref int top, ref int availableHeight)
        {
            int s = startFromSectionIndex;
            for (; s < sectionsToRender.Count; s++)
            {
                Section section = sectionsToRender[s];
                if (section.IsVisible(storage))
                {
                    if (availableHeight >= section.Height)
                    {
                        this.RenderSectionTopToDown(section, engine, storage, ref top, ref availableHeight);
                        // A NewPageAfter section is drawn and the next index is returned, so the
                        // following page starts after it.
                        if (section.NewPageAfter)
                        {
                            s++;
                            startFromSectionIndex = s;
                            availableHeight = 0;
                            break;
                        }


                    }
                    else
                    {
                        // A section that does not fit is not drawn; its own index is returned so
                        // it leads the next page.
                        startFromSectionIndex = s;
                        availableHeight = 0;
                        break;
                    }
                }
            }
            return s;
        }
        /// <summary>
        /// True when this group or any nested group, at any depth, reports a changed footer key.
        /// </summary>
        bool HasGroupFooterChanged(Group group)
        {
            bool result = group.IsChangedFooter;
            if (!result)
            {
                foreach (Group subGroup in group.Groups)
                {
                    if (HasGroupFooterChanged(subGroup))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Draws every visible section downward from y and returns how many were drawn; unlike
        /// RenderSectionsInDetailSection it never checks for room.
        /// </summary>
        int RenderSectionsTopToDown(IEnumerable<Section> sections, IRender engine, IStorage storage, ref int y, ref int availableHeight)
        {
            int n = 0;
            foreach (Section section in sections)
            {
                if (section.IsVisible(storage))
                {
                    RenderSectionTopToDown(section, engine, storage, ref y, ref availableHeight);
                    n++;
                }
            }
            return n;
        }
        /// <summary>
        /// Draws visible sections upward from y, the first one lowest, and returns the count drawn.
        /// </summary>
        int RenderSectionsDownToTop(IEnumerable<Section> sections, IRender engine, IStorage storage, ref int y, ref int availableHeight)
        {
            int n = 0;
            foreach (Section section in sections)
            {
                if (section.IsVisible(storage))
                {
                    RenderSectionDownToTop(section, engine, storage, ref y, ref availableHeight);
                    n++;
                }
            }
            return n;
            }

        /// <summary>
        /// Places the section's top at y and advances y and the remaining height by PrintedHeight,
        /// which falls back to Height when unset. Resetting it to 0 afterwards keeps a value set
        /// during this render from carrying into the section's next placement.
        /// </summary>
        private void RenderSectionTopToDown(Section section, IRender engine, IStorage storage, ref int y, ref int availableHeight)
        {
            System.Diagnostics.Debug.Assert(availableHeight >= 0 );
            System.Diagnostics.Debug.Assert(section.Height >= 0);
            System.Diagnostics.Debug.Assert(y >= 0);

            section.Location = new Point(section.Location.X, y);
            section.Render(engine, storage);
            y = y + section.PrintedHeight;
            availableHeight = availableHeight - section.PrintedHeight;
            section.PrintedHeight = 0;
        }

        /// <summary>
        /// Places the section so its bottom edge sits at y: y 950 with height 50 puts its top at
        /// 900 and leaves y at 900. This uses Height, not PrintedHeight.
        /// </summary>
        private void RenderSectionDownToTop(Section section, IRender engine, IStorage storage, ref int y, ref int availableHeight)
        {
            System.Diagnostics.Debug.Assert(availableHeight >= 0);
            System.Diagnostics.Debug.Assert(section.Height >= 0);
            System.Diagnostics.Debug.Assert(y >= 0);

            section.Location = new Point(section.Location.X, y - section.Height);
            section.Render(engine, storage);
            y = y - section.Height;
            availableHeight = availableHeight - section.Height;
        }


        /// <summary>
        /// Returns the first total whose name matches ignoring case under the current culture, or
        /// null.
        /// </summary>
        public Total GetTotal(string name)
        {
            foreach (Total total in totals)
            {
                if (string.Compare(name, total.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return total;
                }
            }
            return null;
        }

        #region IPersistable Members
        /// <summary>
        /// RestartRenderFromSectionIndex is the index to resume at in the current state's list.
        /// StartY offsets the page top, EndY is the last drawn bottom, and SameRecord marks a
        /// detail split across pages.
        /// </summary>
        private class RenderContextState
        {
            public int RestartRenderFromSectionIndex;
            public int StartY;
            public int EndY;
            public RenderState CurrentState;
            public bool SameRecord;
        }
        /// <summary>
        /// Phases of the per-record cycle; a new state starts in PrintingHeaders, the default
        /// value.
        /// </summary>
        enum RenderState
        {
            PrintingHeaders = 0,
            PrintingDetails = 1,
            PrintingFooters = 2,
        }
        /// <summary>
        /// Loads children in a fixed order: running totals, groups, subreport definitions, then
        /// sections. Any failure is rethrown wrapped in one generic exception, with the cause as
        /// its inner exception.
        /// </summary>
        public void Load(XElement node)
        {
            try
            {
                //--- carica eventuali running totals
                foreach (var n in
                    (from item in node.Elements()
                    where item.Name.LocalName == "running-total"
                    select item
                    ).ToList())
                {
                    // Each running-total element becomes a plain Total bound to this report.
                    Total t = new Total(this);
                    t.Load(n);
                    this.totals.Add(t);
                }

                //--- carica eventuali gruppi
                 foreach (var group in node.Elements().Where(item => item.Name.LocalName == "group").ToList())
                 {
                     Group g = new Group(this);
                     g.Load(group);
                     groups.Add(g);
                 }

                //--- carica eventuali sottoreport
                 var subreports = node.Descendants("subreport-definitions");
                 var subreports2 = subreports.Descendants("subreport-definition");
                 var subReportDefinition = (from item in subreports2  select item).ToList();

              
                if (subReportDefinition != null)
                {
                    foreach (var n in subReportDefinition)
                    {
                        // Each definition is a full Report named by its name attribute and may
                        // only carry a detail section, since any other section lands in sections
                        // and is rejected. It copies this report's PageHeight as it stands when
                        // Load runs and is marked as a subreport.
                        Report r = new Report(n.Attribute("name").Value);
                        r.Load(n);
                        if (r.sections.Count > 0) throw new NotSupportedException(string.Format("Il sottoreport {0} deve avere una sola sezione di tipo dettaglio", r.TemplateFile));
                        r.PageHeight = this.PageHeight;
                        r.IsSubreport = true;
                        this.subReports.Add(r);
                    }
                 
                }

                //--- carica le varie sezioni
                foreach (var section in node.Elements().Where(item => item.Name.LocalName == "section").ToList())
                {
                    Section s = null;
                    SectionType ss = SectionType.Undefined;
                    try
                    {
                        // The type attribute is parsed case-insensitively; an unknown name fails
                        // with the offending value.
                        ss =  (SectionType) Enum.Parse(typeof(SectionType), Shared.AttributeValue(section, "type").ToLower(), true);
                    }
                    catch (Exception)
                    {

                        throw new Exception(string.Format("Tipo sezione non valido {0}", Shared.AttributeValue(section, "type").ToLower()));
                    }

                    switch ( ss)
                    {
                        case SectionType.Report_Header:
                            s = new ReportHeader(this);
                            break;
                        case SectionType.Page_Header:
                            s = new PageHeader(this);
                            break;
                        case SectionType.Detail:
                            s = new Detail(this);
                            break;
                        case SectionType.Report_Footer:
                            s = new ReportFooter(this);
                            break;
                        case SectionType.Page_Footer:
                            s = new PageFooter(this);
                            break;
                        // Group header and footer sections are rejected at report level.
                        case SectionType.Group_Header:
                            throw new Exception("Sezione group header non prevista");
                        case SectionType.Group_Footer:
                            throw new Exception("Sezione group footer non prevista");
                    }
                    s.Load(section);


                    // Only one detail is kept, so a later Detail section replaces an earlier one;
                    // all other sections append to sections in document order.
                    if (s.Type == SectionType.Detail)
                    {
                        this.detail = s;
                    }
                    else
                    {
                        sections.Add(s);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Errore nel caricamento delle sezioni"), e);

            }
        }

        #endregion
    }

}
