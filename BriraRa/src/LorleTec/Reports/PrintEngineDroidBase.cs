/*
 * Android base for a report print engine that opens the report's XML template and turns its paper
 * section into page size, margins and orientation on the report, plus an Android print media size.
 * LoadProperties walks the elements under the first paper node: a named size goes through
 * setMediaSixe to a predefined or built media size, while "custom" builds one from the template's
 * width and height. ToMils converts millimetre values into the thousandths of an inch that
 * PrintAttributes.MediaSize takes. The result is kept in mediaSize for subclasses to use.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using Android.Print;
using Android.Content.Res;
using Android.Net;
using Android.Graphics;

namespace LorleTec.Reports
{
    public abstract class PrintEngineDroidBase : PrintEngine
    {
        protected int pages = 0;
        /// <summary>
        /// Set while LoadProperties reads a size element; stays null when the size name is not one
        /// setMediaSixe knows.
        /// </summary>
        protected PrintAttributes.MediaSize mediaSize;

        public PrintEngineDroidBase()
        {
        }

        public PrintEngineDroidBase(Report report, IStorage storage) : base(report, storage)
        {
        }

        protected override TextReader CreateReportStream(Report report)
        {
            // The file is opened with FileShare.ReadWrite, so reading still works while another
            // handle has it open for writing; disposing the returned reader closes the file.
            TextReader reader = new StreamReader(File.Open(report.TemplateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader;
        }

        protected override void LoadProperties(XElement node)
        {
            /*Carica le proprietà specifiche per il sistema operativo*/
            XElement paper = node.Descendants("paper").FirstOrDefault();
            // Descendants searches the whole subtree, so a paper element at any depth counts and
            // only the first one in document order is used.
            if (paper == null)
                throw new Exception("Il nodo <paper> non esiste nel modello xml. File report non valido.");

            string formatName = string.Empty;
            // Element names are lowercased before matching, so "Size" and "SIZE" both hit the size
            // case; other names are ignored, and a repeated element overwrites what an earlier one
            // set.
            foreach (XElement xe in paper.Descendants())
            {
                switch (xe.Name.LocalName.ToLower())
                {
                    case "size":
                        // First throws InvalidOperationException when the value attribute is
                        // missing.
                        formatName = xe.Attributes("value").First().Value;
                        // "custom" is compared case-insensitively, but setMediaSixe matches names
                        // exactly, so "a4" reaches its default and leaves mediaSize null.
                        if (formatName.ToLower() != "custom")
                        {
                            setMediaSixe(formatName);
                            // For named formats, the template's height and width are read only
                            // when the report lacks one of the two dimensions; otherwise the
                            // existing values are kept.
                            if (report.PageHeight == 0 || report.PageWidth == 0)
                            {
                                // Prefixing "0" makes an empty attribute parse as 0 and leaves
                                // digits unchanged: "" becomes "0" and gives 0, "297" becomes
                                // "0297" and gives 297, while "-5" becomes "0-5" and throws
                                // FormatException.
                                report.PageHeight = int.Parse("0" + xe.Attributes("height").First().Value);
                                report.PageWidth = int.Parse("0" + xe.Attributes("width").First().Value);
                                // Reached when either dimension is still zero after reading, for
                                // example from an empty attribute.
                                if (report.PageHeight == 0 || report.PageWidth == 0)
                                    throw new Exception("Formato carta non supportato dalla stampante");
                            }
                        }
                        else
                        {
                            // A custom size always overwrites both dimensions, whatever the report
                            // held before, and zero values are not rejected here.
                            report.PaperName = "Custom";
                            report.PageHeight = int.Parse("0" + xe.Attributes("height").First().Value);
                            report.PageWidth = int.Parse("0" + xe.Attributes("width").First().Value);
                            // For example width 100 and height 150 give the label "Custom 100 x
                            // 150" and a size of 3937 by 5906 thousandths of an inch.
                            mediaSize = new PrintAttributes.MediaSize("Custom", "Custom " + report.PageWidth.ToString() + " x " + report.PageHeight.ToString(), ToMils(report.PageWidth), ToMils(report.PageHeight));
                        }
                        break;
                    case "margin":
                        // Every margin element needs all four attributes, since a missing one
                        // makes First throw; empty values become 0 through the "0" prefix.
                        report.MarginTop = int.Parse("0" + xe.Attributes("top").First().Value);
                        report.MarginBottom = int.Parse("0" + xe.Attributes("bottom").First().Value);
                        report.MarginLeft = int.Parse("0" + xe.Attributes("left").First().Value);
                        report.MarginRight = int.Parse("0" + xe.Attributes("right").First().Value);
                        break;
                    case "landscape":
                        // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                        // white space; any other value, including an empty one, throws
                        // FormatException.
                        report.Landscape = bool.Parse(xe.Attributes("value").First().Value);
                        break;
                }
            }
        }


        /// <summary>
        /// Maps a paper name to a media size by exact, case-sensitive match. ISO A, B and C sizes
        /// and several North American sizes use Android's predefined constants; the other named
        /// sizes are built from millimetre dimensions through ToMils. An unknown name sets
        /// mediaSize to null without throwing.
        /// </summary>
        private void setMediaSixe(string format)
        {
            switch (format)
            {
                case "Quarto":
                    mediaSize = PrintAttributes.MediaSize.NaQuarto;
                    break;
                case "Foolscap":
                    mediaSize = PrintAttributes.MediaSize.NaFoolscap;
                    break;
                case "Executive":
                    // These dimensions are already in thousandths of an inch, 7.25 by 10.5 inches,
                    // so ToMils is not applied.
                    mediaSize = new PrintAttributes.MediaSize("Executive", "Executive 7.25 × 10.5 in", 7250, 10500);
                    break;
                case "Government-letter":
                    mediaSize = PrintAttributes.MediaSize.NaGovtLetter;
                    break;
                case "Letter":
                    mediaSize = PrintAttributes.MediaSize.NaLetter;
                    break;
                case "Legal":
                    mediaSize = PrintAttributes.MediaSize.NaLegal;
                    break;
                case "Ledger":
                    mediaSize = PrintAttributes.MediaSize.NaLedger;
                    break;
                case "Tabloid":
                    mediaSize = PrintAttributes.MediaSize.NaTabloid;
                    break;
                case "Post":
                    // Sizes given in millimetres are converted: 394 mm becomes 15512 and 489 mm
                    // becomes 19252 thousandths of an inch.
                    mediaSize = new PrintAttributes.MediaSize("Post", "Post 394 × 489", ToMils(394), ToMils(489));
                    break;
                case "Crown":
                    mediaSize = new PrintAttributes.MediaSize("Crown", "Crown 381 × 508", ToMils(381), ToMils(508));
                    break;
                case "Large post":
                    // The id has no space while the matched name and label keep it.
                    mediaSize = new PrintAttributes.MediaSize("LargePost", "Large post 419 × 533", ToMils(419), ToMils(533));
                    break;
                case "Demy":
                    mediaSize = new PrintAttributes.MediaSize("Demy", "Demy 445 × 572", ToMils(445), ToMils(572));
                    break;
                case "Medium":
                    mediaSize = new PrintAttributes.MediaSize("Medium", "Medium 457 × 584", ToMils(457), ToMils(584));
                    break;
                case "Royal":
                    mediaSize = new PrintAttributes.MediaSize("Royal", "Royal 508 × 635", ToMils(508), ToMils(635));
                    break;
                case "Elephant":
                    mediaSize = new PrintAttributes.MediaSize("Elephant", "Elephant 584 × 711", ToMils(584), ToMils(711));
                    break;
                case "Double demy":
                    mediaSize = new PrintAttributes.MediaSize("DoubleDemy", "Double demy 572 × 889", ToMils(572), ToMils(889));
                    break;
                case "Quad demy":
                    mediaSize = new PrintAttributes.MediaSize("QuadDemy", "Quad demy 889 × 1143", ToMils(889), ToMils(1143));
                    break;
                case "Statement":
                    mediaSize = new PrintAttributes.MediaSize("Statement", "Statement 140 × 216", ToMils(140), ToMils(216));
                    break;
                case "A0":
                    mediaSize = PrintAttributes.MediaSize.IsoA0;
                    break;
                case "A1":
                    mediaSize = PrintAttributes.MediaSize.IsoA1;
                    break;
                case "A2":
                    mediaSize = PrintAttributes.MediaSize.IsoA2;
                    break;
                case "A3":
                    mediaSize = PrintAttributes.MediaSize.IsoA3;
                    break;
                case "A4":
                    mediaSize = PrintAttributes.MediaSize.IsoA4;
                    break;
                case "A5":
                    mediaSize = PrintAttributes.MediaSize.IsoA5;
                    break;
                case "A6":
                    mediaSize = PrintAttributes.MediaSize.IsoA6;
                    break;
                case "A7":
                    mediaSize = PrintAttributes.MediaSize.IsoA7;
                    break;
                case "A8":
                    mediaSize = PrintAttributes.MediaSize.IsoA8;
                    break;
                case "A9":
                    mediaSize = PrintAttributes.MediaSize.IsoA9;
                    break;
                case "A10":
                    mediaSize = PrintAttributes.MediaSize.IsoA10;
                    break;
                case "B0":
                    mediaSize = PrintAttributes.MediaSize.IsoB0;
                    break;
                case "B1":
                    mediaSize = PrintAttributes.MediaSize.IsoB1;
                    break;
                case "B2":
                    mediaSize = PrintAttributes.MediaSize.IsoB2;
                    break;
                case "B3":
                    mediaSize = PrintAttributes.MediaSize.IsoB3;
                    break;
                case "B4":
                    mediaSize = PrintAttributes.MediaSize.IsoB4;
                    break;
                case "B5":
                    mediaSize = PrintAttributes.MediaSize.IsoB5;
                    break;
                case "B6":
                    mediaSize = PrintAttributes.MediaSize.IsoB6;
                    break;
                case "B7":
                    mediaSize = PrintAttributes.MediaSize.IsoB7;
                    break;
                case "B8":
                    mediaSize = PrintAttributes.MediaSize.IsoB8;
                    break;
                case "B9":
                    mediaSize = PrintAttributes.MediaSize.IsoB9;
                    break;
                case "B10":
                    mediaSize = PrintAttributes.MediaSize.IsoB10;
                    break;
                case "C0":
                    mediaSize = PrintAttributes.MediaSize.IsoC0;
                    break;
                case "C1":
                    mediaSize = PrintAttributes.MediaSize.IsoC1;
                    break;
                case "C2":
                    mediaSize = PrintAttributes.MediaSize.IsoC2;
                    break;
                case "C3":
                    mediaSize = PrintAttributes.MediaSize.IsoC3;
                    break;
                case "C4":
                    mediaSize = PrintAttributes.MediaSize.IsoC4;
                    break;
                case "C5":
                    mediaSize = PrintAttributes.MediaSize.IsoC5;
                    break;
                case "C6":
                    mediaSize = PrintAttributes.MediaSize.IsoC6;
                    break;
                case "C7":
                    mediaSize = PrintAttributes.MediaSize.IsoC7;
                    break;
                case "C8":
                    mediaSize = PrintAttributes.MediaSize.IsoC8;
                    break;
                case "C9":
                    mediaSize = PrintAttributes.MediaSize.IsoC9;
                    break;
                case "C10":
                    mediaSize = PrintAttributes.MediaSize.IsoC10;
                    break;
                default:
                    // LoadProperties goes on after this, so an unknown named format leaves
                    // mediaSize null and only the page dimensions describe the paper.
                    mediaSize = null;
                    break;
            }
        }

        private int ToMils(int v)
        {
            // Millimetres divided by 25.4 give inches, and multiplying by 1000 gives thousandths;
            // v * 1000 is integer arithmetic before the division by a double, and Math.Round sends
            // an exact .5 result to the nearest even value.
            return (int)Math.Round(v * 1000 / 25.4);
        }

    }
}
