/*
 * Backs a popup that takes an amount to apply to one ScadenViewModel row. The constructor builds
 * display strings from that row and computes the largest amount still available. That amount is
 * the row's Imp, minus its ImpPag, minus the payments the ScadenListViewModel holds as pending,
 * plus those it holds as to-delete. The constructor pre-fills Pag with this maximum. Every change
 * to Pag recomputes the residual ScadRes and its colour through OnPropertyChanged. DoneCommand
 * validates Pag against the maximum, hands the amount to the list's Incassa, adds it to the row's
 * EditedImpPag and closes the popup, while CancelCommand only closes it.
 */
using BriraRa.Core;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BriraRa.Forms.Views;
using One.Forms.Commands;
using Rg.Plugins.Popup.Services;

namespace BriraRa.Forms.ViewModels
{
    public class PagRowPopupControllerViewModel : One.ViewModels.ViewModel
    {
        ScadenListViewModel scadenListViewModel;
        ScadenViewModel scadenViewModel;
        /// <summary>
        /// Set in the constructor, with Imp 100, ImpPag 30, pending 20 and to-delete 5 giving 55.
        /// DoneCommand uses it as the bound and OnPropertyChanged uses it as the cap.
        /// </summary>
        decimal maxImpPagAvailable = 0;
        decimal impPagPendingPags = 0;
        decimal impPagToDeletePags = 0;
        /// <summary>
        /// Becomes true once an amount has been accepted, after which DoneCommand does nothing, so
        /// the same amount cannot be applied twice.
        /// </summary>
        bool isPagIncassato = false;

        public Xamarin.Forms.Color ScadImpBackgroundColor
        {
            get { return scadImpBackgroundColor; }
            set { this.SetAndNotifyIfChanged(ref this.scadImpBackgroundColor, value); }
        }

        public Xamarin.Forms.Color ScadResBackgroundColor
        {
            get { return scadResBackgroundColor; }
            set { this.SetAndNotifyIfChanged(ref this.scadResBackgroundColor, value); }
        }

        public string FatTipo
        {
            get { return fatTipo; }
            set { this.SetAndNotifyIfChanged(ref this.fatTipo, value); }
        }

        public string FatNr
        {
            get { return fatNr; }
            set { this.SetAndNotifyIfChanged(ref this.fatNr, value); }
        }

        public string FatData
        {
            get { return fatData; }
            set { this.SetAndNotifyIfChanged(ref this.fatData, value); }
        }

        public string FatTot
        {
            get { return fatTot; }
            set { this.SetAndNotifyIfChanged(ref this.fatTot, value); }
        }

        public string ScadRata
        {
            get { return scadRata; }
            set { this.SetAndNotifyIfChanged(ref this.scadRata, value); }
        }

        public string ScadImp
        {
            get { return scadImp; }
            set { this.SetAndNotifyIfChanged(ref this.scadImp, value); }
        }

        public string ScadImpPag
        {
            get { return scadImpPag; }
            set { this.SetAndNotifyIfChanged(ref this.scadImpPag, value); }
        }

        /// <summary>
        /// Setting this raises a property change, which OnPropertyChanged uses to refresh ScadRes
        /// and ScadResBackgroundColor.
        /// </summary>
        public string Pag
        {
            get { return pag; }
            set { this.SetAndNotifyIfChanged(ref this.pag, value); }
        }

        public string ScadRes
        {
            get { return scadRes; }
            set { this.SetAndNotifyIfChanged(ref this.scadRes, value); }
        }

        public PagRowPopupControllerViewModel(ScadenListViewModel scadenListViewModel, ScadenViewModel scadenViewModel)
        {
            this.scadenListViewModel = scadenListViewModel;
            this.scadenViewModel = scadenViewModel;

            // With a Doc, the label is DesSint when it is non-empty, otherwise Des, followed by
            // the year. Without a Doc it falls back to "Fatt." plus the year.
            if (scadenViewModel.Doc != null)
            {
                if (string.IsNullOrEmpty(scadenViewModel.Doc.TbDocTipo.DesSint))
                {
                    this.fatTipo = scadenViewModel.Doc.TbDocTipo.Des;
                }
                else
                {
                    this.fatTipo = scadenViewModel.Doc.TbDocTipo.DesSint;
                }

                this.fatTipo = $"{this.fatTipo} {scadenViewModel.Anno.ToString()}";
            }
            else
            {
                this.fatTipo = $"Fatt. {scadenViewModel.Anno.ToString()}";
            }

            // Serie is appended after a slash only when it is non-blank once trimmed: Num 12 with
            // Serie "A" gives "12/A", while Serie "  " gives "12".
            this.fatNr = $"{scadenViewModel.Num.ToString()}{(String.IsNullOrEmpty(scadenViewModel.Serie?.Trim()) ? "" : $"/{scadenViewModel.Serie}")}";

            // Without a date fatData keeps its empty initial value.
            if (scadenViewModel.DataFat.HasValue)
            {
                this.fatData = $" del {scadenViewModel.DataFat.Value.ToString("dd/MM/yyyy")}";
            }

            this.fatTot = scadenViewModel.TotFat.GetValueOrDefault().ToString(Application.Current.MoneyDisplayFormat);

            // When both Scaden and Doc are null, scadRata stays empty.
            if (scadenViewModel.Scaden != null)
            {
                this.scadRata = $"Scad. {scadenViewModel.Scaden.Key.Rata} del {scadenViewModel.Scaden.DataScad.ToString("dd/MM/yyyy")} €";
            }
            else
                if (scadenViewModel.Doc != null)
            {
                this.scadRata = $" €";
            }

            this.scadImp = scadenViewModel.Imp.GetValueOrDefault().ToString(Application.Current.MoneyDisplayFormat);
            // Each pending or to-delete payment counts both its ImpPag and its ImpAbb.
            impPagPendingPags = scadenListViewModel.GetPendingPags(scadenViewModel).Sum(p => p.ImpPag + p.ImpAbb);
            impPagToDeletePags = scadenListViewModel.GetToDeletePags(scadenViewModel).Sum(p => p.ImpPag + p.ImpAbb);
            // The paid amount shown includes changes not yet saved: stored ImpPag plus pending
            // minus to-delete.
            this.scadImpPag = (scadenViewModel.ImpPag.GetValueOrDefault() + impPagPendingPags - impPagToDeletePags).ToString(Application.Current.MoneyDisplayFormat);
            maxImpPagAvailable = scadenViewModel.Imp.GetValueOrDefault() - scadenViewModel.ImpPag.GetValueOrDefault() - impPagPendingPags + impPagToDeletePags;
            // Assigned through the property rather than the field so that OnPropertyChanged
            // computes ScadRes right away. The maximum and both sums must already be set at this
            // point, or the residual would be computed from zeros.
            this.Pag = maxImpPagAvailable.ToString(Application.Current.MoneyDisplayFormat);
            // Written to the field directly, so no change notification is raised during
            // construction.
            this.scadImpBackgroundColor = Xamarin.Forms.Color.FromHex("#F0F0F0");

            this.CancelCommand = new ViewModelCommandProxy(
                    this,
                    new DelegateCommand<object>(async (command, args) =>
                    {
                        await PopupNavigation.Instance.PopAsync();
                    })
                );

            this.DoneCommand = new ViewModelCommandProxy(
                    this,
                    new DelegateCommand<object>((command, args) =>
                    {
                        // After a successful Done, later taps are ignored.
                        if (!isPagIncassato)
                        {
                            App.Current.InvokeOnMainThread(() =>
                            {
                                try
                                {
                                    // A value that cannot be parsed only shows a message and
                                    // leaves the popup open.
                                    if (StringExtensions.SmartParseDecimal(Pag, out var selectedPag))
                                    {
                                        // A positive entry above the maximum, or a negative entry
                                        // below it, is refused, and zero passes. With a maximum of
                                        // 55, 60 is refused and 55 is accepted.
                                        if ((selectedPag > 0 && selectedPag > maxImpPagAvailable) || (selectedPag < 0 && selectedPag < maxImpPagAvailable))
                                        {
                                            Application.Current.Messages.Info($"L'importo massimo che è possible incassare è pari a {maxImpPagAvailable.ToString(Application.Current.MoneyDisplayFormatEuro)}");
                                            // Going through the property resets the field to the
                                            // maximum and also refreshes the residual.
                                            Pag = maxImpPagAvailable.ToString(Application.Current.MoneyDisplayFormat);
                                        }
                                        else
                                        {
                                            // The flag is set before Incassa runs, so a repeat tap
                                            // is ignored even if Incassa throws.
                                            isPagIncassato = true;
                                            scadenListViewModel.Incassa(scadenViewModel, selectedPag);
                                            scadenViewModel.EditedImpPag += selectedPag;
                                            PopupNavigation.Instance.PopAsync();
                                        }
                                    }
                                    else
                                    {
                                        Application.Current.Messages.Info("Inserire un importo valido");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from parsing, Incassa or closing is shown as
                                    // an error message instead of propagating.
                                    Application.Current.Messages.Error(ex);
                                }
                            });
                        }
                    }
                )
            );
        }

        /// <summary>
        /// scadImpBackgroundColor is overwritten in the constructor, so only scadResBackgroundColor
        /// keeps this value until Pag first changes.
        /// </summary>
        Xamarin.Forms.Color scadImpBackgroundColor = Xamarin.Forms.Color.FromHex("F7F3F3");
        Xamarin.Forms.Color scadResBackgroundColor = Xamarin.Forms.Color.FromHex("F7F3F3");
        String fatTipo = "";
        String fatNr = "";
        String fatData = "";
        String fatTot = "";
        String scadRata = "";
        String scadImp = "";
        String scadImpPag = "";
        String pag = "";
        string scadRes = "";

        /// <summary>
        /// Recomputes the residual as Imp minus entered amount minus ImpPag minus pending plus
        /// to-delete, using absolute values. Take Imp 100, ImpPag 30, pending 20, to-delete 5 and
        /// maximum 55. Pag 40 gives 15, while Pag 70 exceeds 55, so 55 is used instead and the
        /// residual is 0.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == nameof(Pag))
            {
                StringExtensions.SmartParseDecimal(Pag, out decimal pagValue);

                decimal scadRes;
                if (pagValue > maxImpPagAvailable)
                    scadRes = Math.Abs(scadenViewModel.Imp.GetValueOrDefault()) - Math.Abs(maxImpPagAvailable) - Math.Abs(scadenViewModel.ImpPag.GetValueOrDefault()) - Math.Abs(impPagPendingPags) + Math.Abs(impPagToDeletePags);
                else
                    scadRes = Math.Abs(scadenViewModel.Imp.GetValueOrDefault()) - Math.Abs(pagValue) - Math.Abs(scadenViewModel.ImpPag.GetValueOrDefault()) - Math.Abs(impPagPendingPags) + Math.Abs(impPagToDeletePags);

                // A negative residual is clamped to zero before display.
                if (scadRes < 0)
                    scadRes = 0;
                this.ScadRes = scadRes.ToString(Application.Current.MoneyDisplayFormat);
                // A zero residual is shown grey; anything left over is shown light blue.
                if (scadRes == 0)
                    this.ScadResBackgroundColor = Xamarin.Forms.Color.FromHex("#F0F0F0");
                else
                    this.ScadResBackgroundColor = Xamarin.Forms.Color.FromHex("#ADD8E6");
            }
        }

        public ICommand DoneCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

    }
}
