/*
 * Wraps a statistic report entry with its view, file name and a display name derived from that
 * file name.
 */
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.IO;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    public class ReportItemViewModel : ObservableObject
    {
        public string ReportFilename { get; private set; }

        public string ReportDisplayName { get; private set; }

        public Stat Stat { get; private set; }

        public string Des { get; set; }

        public string Details { get; set; }

        public StatVista StatVista { get; internal set; }

        public string Info { get; internal set; }

        public ReportItemViewModel(Stat stat, StatVista statVista, string reportFilename)
        {
            this.Details = stat.Note;
            this.Stat = stat;
            this.StatVista = statVista;
            this.ReportFilename = reportFilename;

            var name = System.IO.Path.GetFileNameWithoutExtension(reportFilename);

            // Each pass drops everything up to and including the first underscore, so
            // "a_b_Sales.rpt" becomes "Sales"; a name without underscores is kept whole.
            while (name.IndexOf('_') > -1)
                name = name.Split(new[] { '_' }, 2)[1];
            this.ReportDisplayName = name;
        }
    }
}
