/*
 * Loads the open Scaden entries for an Anag and the BV documents still to be collected, then
 * computes summary totals as change-notifying properties. The starting filter comes from the
 * current profile's agent setting. The toolbar command toggles between SoloAgente and Tutte, then
 * reloads. Read queries the repositories inside Task.Run and assigns the results after each await.
 * Until Read completes, Scadens and DdtSosps are null and every total is zero.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Forms;
using One.Forms.Commands;
using One.ViewModels;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Forms;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using BriraRa.Searches;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BriraRa.ViewModels
{
    public class ScadenSummaryViewModel : ViewModel
    {
        FiltroScadenze filtroScad;
        decimal totFat;
        decimal totEspos;
        decimal totIns;
        decimal totRDScad;
        decimal totDdtSosp;
        decimal totDaRiscuotere;
        decimal totPag;
        decimal totScad;
        decimal totRes;
        int totalItems;

        public List<Scaden> Scadens { get; private set; }
        public List<DocTes> DdtSosps { get; private set; }

        /// <summary>
        /// A null document or document without Doc gives a null Anag; Document is assigned only
        /// after the other constructor has run.
        /// </summary>
        public ScadenSummaryViewModel(DocumentViewModel documentViewModel) : this(documentViewModel?.Doc?.Anag)
        {
            Document = documentViewModel;
        }
        string filtraAgenteToolbarText = "Mostra tutte";
        public ScadenSummaryViewModel(Anag anag)
        {
            // The profile's PrivVisSca number is cast straight to FiltroScadenze.
            filtroScad = (FiltroScadenze)BriraRa.Application.Current.CurrentProfile.TbAgente.PrivVisSca;

            Anag = anag;

            FiltraAgenteToolbarCommand = new ViewModelCommandProxy(
                this,
                new DelegateCommand<object>(async (commands, args) =>
                {
                    // The toggle and the reload both run inside the BeginOperation scope, which is
                    // disposed only after Read finishes.
                    using (BeginOperation())
                    {
                        IsAgenteFiltered = !IsAgenteFiltered;
                        await Read();
                    }
                })
            );

        }
        
        public async Task Read()
        {
            var items = await Task.Run(() => new List<Scaden>(
                    new ScadenRepository(BriraRa.Application.Current.One)
                        .GetAllOpenScaden(Anag, filtroScad)
            ));

            decimal tmpTotFat = 0;

            decimal tmpTotEspos = 0;
            decimal tmpTotIns = 0;
            decimal tmpTotRDScad = 0;
            decimal tmpTotPag = 0;

            foreach (var scaden in items)
            {
                // The Ins flag is forced to false on the entity itself, so an authorization entry
                // never adds its Imp to TotIns.
                if (scaden.IsAutorizzazione)
                {
                    scaden.Ins = false;
                }
                tmpTotFat += scaden.TotFat;
                tmpTotEspos += scaden.Imp;
                tmpTotIns += scaden.Ins ? scaden.Imp : 0;
                // Counts Imp only for Tipo 3 with DataScad strictly before today's local date.
                tmpTotRDScad += scaden.Tipo == 3 && scaden.DataScad < DateTime.Now.Date ? scaden.Imp : 0;
                tmpTotPag += scaden.ImpPagSum;
            }
            // These totals are published before the second query runs, so bindings can briefly see
            // them next to the previous document totals.
            Scadens = items;
            TotFat = tmpTotFat;
            TotIns = tmpTotIns;
            TotRDScad = tmpTotRDScad;
            TotPag = tmpTotPag;
            decimal tmpTotDdtSosp = 0;
            var ddtSosps = await Task.Run(() =>
            {
                // With multiple collections enabled, partially collected documents are included as
                // well as uncollected ones.
                var options = new SearchDocumentOptions()
                {
                    DocTipo = "BV",
                    Incassati =
                            Forms.App.Current.Options.DocEnableIncassiMultipli ? 
                            (StatoIncasso.ParzialmenteIncassati | StatoIncasso.NonIncassati) : StatoIncasso.NonIncassati
                };
                // Without an Anag, no AnagKey restriction is set on the search.
                if (Anag != null)
                {
                    options.AnagKey = Anag.Key;
                }
                return new List<DocTes>(new DocTesRepository(BriraRa.Application.Current.One).GetAll(options));
            });
            foreach (var item in ddtSosps)
            {
                // Each document gets TotDocDaPag recomputed and contributes what remains unpaid.
                // Totale 100, TotOmag 10 and TotImpPag 30 give TotDocDaPag 90 and add 60.
                item.TotDocDaPag = item.Totale - item.TotOmag;
                tmpTotDdtSosp += item.TotDocDaPag - item.TotImpPag;
            }
            DdtSosps = ddtSosps;
            TotDdtSosp = tmpTotDdtSosp;
            // These use properties assigned just above, so TotDdtSosp, TotIns, TotRDScad and
            // TotPag must be set first. Imp sum 500, TotDdtSosp 60, TotIns 100, TotRDScad 50 and
            // TotPag 200 give TotEspos 560, TotDaRiscuotere 210, TotScad 410 and TotRes 360.
            TotEspos = tmpTotEspos + TotDdtSosp;
            TotDaRiscuotere = TotIns + TotRDScad + TotDdtSosp;
            TotalItems = items.Count + ddtSosps.Count;
            TotScad = TotEspos - TotIns - TotRDScad;
            TotRes = TotEspos - TotPag;
        }

        public string FiltraAgenteToolbarText
        {
            get => filtraAgenteToolbarText;
            private set => SetAndNotifyIfChanged(ref filtraAgenteToolbarText, value);
        }

        /// <summary>
        /// Read on each access from the current profile rather than cached.
        /// </summary>
        public bool FiltraAgenteIsVisible => BriraRa.Application.Current.CurrentProfile.TbAgente.PrivVisSca == 2;

        /// <summary>
        /// Any filter value other than SoloAgente reads as false, so the first toggle from such a
        /// value selects SoloAgente.
        /// </summary>
        public bool IsAgenteFiltered
        {
            get => filtroScad == FiltroScadenze.SoloAgente;
            private set
            {
                var newFiltroScad = value ? FiltroScadenze.SoloAgente : FiltroScadenze.Tutte;
                if (SetAndNotifyIfChanged(ref filtroScad, newFiltroScad))
                {
                    // The label names what the next toggle does: while filtered it offers "Mostra
                    // tutte".
                    FiltraAgenteToolbarText = filtroScad == FiltroScadenze.SoloAgente ? "Mostra tutte" : "Mostra solo mie";
                }
            }
        }
        public int TotalItems { get => totalItems; private set => SetAndNotifyIfChanged(ref totalItems, value); }
        public decimal TotFat { get => totFat; private set => SetAndNotifyIfChanged(ref totFat, value); }
        public decimal TotEspos { get => totEspos; private set => SetAndNotifyIfChanged(ref totEspos, value); }
        public decimal TotScad { get => totScad; private set => SetAndNotifyIfChanged(ref totScad, value); }
        public decimal TotIns { get => totIns; private set => SetAndNotifyIfChanged(ref totIns, value); }
        public decimal TotRDScad { get => totRDScad; private set => SetAndNotifyIfChanged(ref totRDScad, value); }
        public decimal TotDdtSosp { get => totDdtSosp; private set => SetAndNotifyIfChanged(ref totDdtSosp, value); }
        public decimal TotDaRiscuotere { get => totDaRiscuotere; private set => SetAndNotifyIfChanged(ref totDaRiscuotere, value); }
        public decimal TotPag { get => totPag; private set => SetAndNotifyIfChanged(ref totPag, value); }
        public decimal TotRes { get => totRes; private set => SetAndNotifyIfChanged(ref totRes, value); }
        public Anag Anag { get; internal set; }
        public DocumentViewModel Document { get; internal set; }
        public ICommand FiltraAgenteToolbarCommand { get; private set; }
    }
}
