/*
 * Builds the daily statistics shown for the current agent. DailyStatsViewModel fixes two date
 * ranges when it is constructed and holds one RiepilogoAttivita for each. RiepilogoAttivita stores
 * its range and, on RefreshData, queries DailyStatRepository for the current profile's agent. It
 * then copies the counts and formats the money totals into notifying properties. The ranges are
 * never recomputed, so an instance kept past midnight still reports the day it was created.
 */
using Application = BriraRa.Application;
using BriraRa.Repositories;
using BriraRa.Core.Binding;
using One.Core.Data;
using System.Threading.Tasks;
using System;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Two activity summaries: today from midnight to 23:59:59, and from the agent's end-of-shift
    /// timestamp to that same end of day.
    /// </summary>
    internal class DailyStatsViewModel
	{
        /// <summary>
        /// Both summaries are created in the constructor and never replaced; only their inner
        /// values change on refresh.
        /// </summary>
        public RiepilogoAttivita DayActivity { get; private set; }
        public RiepilogoAttivita WorkShiftActivity { get; private set; }

        public DailyStatsViewModel()
        {
            var daData = DateTime.Now.Date;
            // End of day, e.g. 2024-01-10 00:00:00 becomes 2024-01-10 23:59:59.
            var aData = daData.AddDays(1).AddSeconds(-1);
            this.DayActivity = new RiepilogoAttivita(daData, aData);
            // The reassignment does not affect DayActivity, because DateTime is a value type and
            // was already passed in. For example, an end-of-shift stamp at 14:30 gives a shift
            // range from 14:30 to 23:59:59. Only the start differs between the two summaries.
            daData = Application.Current.CurrentProfile.TbAgente.DataFineTurno;
            this.WorkShiftActivity = new RiepilogoAttivita(daData, aData);
        }

        public async Task RefreshData()
        {
            // Refreshed one after the other, not concurrently.
            await DayActivity.RefreshData();
            // If the first refresh throws, this one never runs and WorkShiftActivity keeps its
            // previous values.
            await WorkShiftActivity.RefreshData();
        }
    }

    /// <summary>
    /// One activity summary over the fixed DaData–AData range. The range is set once in the
    /// constructor. Everything else stays at default (zero counts, null totals) until RefreshData
    /// succeeds.
    /// </summary>
    class RiepilogoAttivita : ObservableObject
    {
        DateTime daData;
        DateTime aData;
        int clientiVisitati;
        int documentiEmessi;
        int altriDocumentiEmessi;
        int documentiSospesi;
        string totDoc;
        string totDocImpOmag;
        string totPag;
        string totPagAbb;
        int chiamate;

        public DateTime DaData
        {
            get { return this.daData; }
            private set { this.SetAndNotifyIfChanged(ref this.daData, value); }
        }

        public DateTime AData
        {
            get { return this.aData; }
            private set { this.SetAndNotifyIfChanged(ref this.aData, value); }
        }

        public int ClientiVisitati
        {
            get { return this.clientiVisitati; }
            private set { this.SetAndNotifyIfChanged(ref this.clientiVisitati, value); }
        }

        public int DocumentiEmessi
        {
            get { return this.documentiEmessi; }
            private set { this.SetAndNotifyIfChanged(ref this.documentiEmessi, value); }
        }

        public int AltriDocumentiEmessi
        {
            get { return this.altriDocumentiEmessi; }
            private set { this.SetAndNotifyIfChanged(ref this.altriDocumentiEmessi, value); }
        }

        public int DocumentiSospesi
        {
            get { return this.documentiSospesi; }
            private set { this.SetAndNotifyIfChanged(ref this.documentiSospesi, value); }
        }

        public string TotDoc
        {
            get { return this.totDoc; }
            private set { this.SetAndNotifyIfChanged(ref this.totDoc, value); }
        }

        public string TotDocImpOmag
        {
            get { return this.totDocImpOmag; }
            private set { this.SetAndNotifyIfChanged(ref this.totDocImpOmag, value); }
        }

        public string TotPag
        {
            get { return this.totPag; }
            private set { this.SetAndNotifyIfChanged(ref this.totPag, value); }
        }

        public string TotPagAbb
        {
            get { return this.totPagAbb; }
            private set { this.SetAndNotifyIfChanged(ref this.totPagAbb, value); }
        }

        public int Chiamate
        {
            get { return this.chiamate; }
            private set { this.SetAndNotifyIfChanged(ref this.chiamate, value); }
        }

        /// <summary>
        /// The private setters mean the range cannot be changed after construction; a new instance
        /// is needed for a different period.
        /// </summary>
        public RiepilogoAttivita(DateTime daData, DateTime aData)
        {
            this.DaData = daData;
            this.AData = aData;
        }
        /// <summary>
        /// The agent is read from the current profile at each call, not captured at construction.
        /// </summary>
        public async Task RefreshData()
        {
            // Custom format with a literal euro sign; the grouping and decimal separators follow
            // the current culture, e.g. 1234.5 gives "€ 1,234.50" under an English culture.
            string moneyFormat = "€ #,###,##0.00";
            try
            {
                // The repository query runs on a worker thread; the properties are set after the
                // await.
                var stats = await Task.Run(() => new DailyStatRepository(Application.Current.One).GetStatsForDocEmessi(Application.Current.CurrentProfile.TbAgente, DaData, AData));

                // The properties are assigned one at a time, each raising its own change
                // notification. A listener may briefly see new counts next to old totals.
                this.ClientiVisitati = stats.ClientiVisitati;
                this.DocumentiEmessi = stats.DocEmessi;
                this.DocumentiSospesi = stats.DocSospesi;
                this.AltriDocumentiEmessi = stats.AltriDocEmessi;
                // The zeros in the format guarantee two decimals and a leading digit, so a zero
                // total shows as "€ 0.00".
                this.TotDoc = stats.TotDoc.ToString(moneyFormat);
                this.TotDocImpOmag = stats.TotDocImpOmag.ToString(moneyFormat);
                this.TotPag = stats.TotPag.ToString(moneyFormat);
                this.TotPagAbb = stats.TotPagAbb.ToString(moneyFormat);
                // Chiamate is the last field copied, and no derived property is notified after it.
                this.Chiamate = stats.Chiamate;
            }
            catch
            {
                // Errors go to the caller unchanged.
                throw;
            }
        }
    }    
}
