/*
 * Loads today's document counts for the current agent on a worker thread and exposes them as
 * Stats. It also exposes three Italian summary lines for issued, suspended and pending documents.
 * Properties are set only after the background work completes.
 */
using System;
using System.Threading.Tasks;

using One.ViewModels;

using BriraRa.Entities;
using BriraRa.Repositories;

namespace BriraRa.Forms.ViewModels
{
    public class TodayStatsViewModel : ViewModel
    {
        private string docSosp;
        private string docDaInviare;
        private string docEmess;
        private BriraRa.Entities.DailyStatEntity stats;

        public TodayStatsViewModel() : base()
        {

        }

        public string DocSosp
        {
            get => this.docSosp;

            private set
            {
                this.SetAndNotifyIfChanged(ref docSosp, value);
            }
        }

        public string DocDaInviare
        {
            get => this.docDaInviare;
            private set
            {
                this.SetAndNotifyIfChanged(ref docDaInviare, value);
            }
        }
        public string DocEmess
        {
            get => this.docEmess;
            private set
            {
                this.SetAndNotifyIfChanged(ref docEmess, value);
            }
        }
        public DailyStatEntity Stats
        {
            get { return this.stats; }
            private set
            {
                this.SetAndNotifyIfChanged(ref this.stats, value);
            }
        }

        public async Task Update()
        {
            // These locals are written by the worker lambda and read only after the await has
            // finished, so the property setters never run on the worker thread.
            string tmpDocSosp = "";
            string tmpDocDaInviare = "";
            string tmpDocEmess = "";
            this.Stats = await Task.Run(() =>
            {
                DailyStatEntity stats;
                // While the application still needs initialisation, no repository is queried and a
                // fresh DailyStatEntity stands in for the results.
                if (BriraRa.Application.Current.IsInitRequired)
                {
                    stats = new DailyStatEntity();
                }
                else
                {
                    var repo = new DailyStatRepository(BriraRa.Application.Current.One);
                    // Both range bounds are today's local date at midnight, so the query covers
                    // the current day only.
                    stats = repo.GetStatsForDocEmessi(BriraRa.Application.Current.CurrentProfile.TbAgente, DateTime.Now.Date, DateTime.Now.Date);
                }
                // A positive count shows the count and its total; for example DocEmessi 3 and
                // TotDoc 150 give "Documenti emessi: 3 Totale: 150". Otherwise a fixed "Nessun"
                // line is used. The two blocks below follow the same rule.
                if (stats.DocEmessi > 0)
                {
                    tmpDocEmess = String.Format("Documenti emessi: {0} Totale: {1}", stats.DocEmessi, stats.TotDoc);
                }
                else
                {
                    tmpDocEmess = "Nessun documento emesso";
                }
                if (stats.DocSospesi > 0)
                {
                    tmpDocSosp = String.Format("Documenti sospesi: {0} Totale: {1}", stats.DocSospesi, stats.TotDocSosp);
                }
                else
                {
                    tmpDocSosp = "Nessun documento sospeso";
                }
                if (stats.DocDaInviare > 0)
                {
                    tmpDocDaInviare = String.Format("Documenti da inviare: {0} Totale: {1}", stats.DocDaInviare, stats.TotDocDaInviare);
                }
                else
                {
                    tmpDocDaInviare = "Nessun documento da inviare";
                }
                return stats;
            });
            // Stats has already been assigned by this point, so its notification fires before
            // those of the three texts. Exceptions from the worker are not caught here and pass to
            // the caller of Update.
            this.DocEmess = tmpDocEmess;
            this.DocSosp = tmpDocSosp;
            this.DocDaInviare = tmpDocDaInviare;

        }
    }
}
