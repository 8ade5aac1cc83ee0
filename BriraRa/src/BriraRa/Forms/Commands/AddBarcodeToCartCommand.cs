using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using One.Core;
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Adds the article of a scanned barcode straight to the cart, with the barcode's unit,
    /// quantity (1 when it has none) and lot.
    /// </summary>
    internal class AddBarcodeToCartCommand : AsyncCommand<AddBarcodeCommandArgs>
    {
        private DocumentViewModel docViewModel;

        public AddBarcodeToCartCommand(DocumentViewModel docViewModel) : base()
        {
            this.docViewModel = docViewModel;
        }

        public override bool CanExecute(AddBarcodeCommandArgs parameter)
        {
            return base.CanExecute(parameter) && parameter?.ParsedBarcode != null && this.docViewModel.Doc.CanModifyRows;
        }

        public override Task Execute(AddBarcodeCommandArgs parameter)
        {
            // The parsed codes are shared by every scan, so they are read before the next scan can
            // overwrite them.
            var codes = parameter.ParsedBarcode;
            var codArt = codes.CodArt;
            var codUm = codes.UM;
            var qta = codes.Qta != 0 ? codes.Qta : 1;
            var lotto = codes.Lotto;

            return Task.Run(() =>
            {
                var row = docViewModel.Doc.NewRow();
                row.CodArt = codArt;
                if (!string.IsNullOrEmpty(codUm))
                    row.CodUm = codUm;
                row.Qta = qta;
                if (!string.IsNullOrEmpty(lotto) && row.Articolo.GesLotti)
                {
                    var det = row.NewDetRow();
                    det.CodLotto = lotto;
                    det.Qta = row.Qta;
                    row.AddDetRow(det);
                }

                Application.Current.InvokeOnMainThread(() =>
                {
                    try
                    {
                        // Only the scanned quantity is checked against the stock, not what the
                        // document already holds of the article.
                        var check = docViewModel.CanAddItem(row.Articolo, codArt, row.Qta, out List<string> messages);
                        if (messages.Count > 0)
                        {
                            Services.Messages.Info(this, new DisplayMessage { Message = String.Join(Environment.NewLine, messages) });
                        }
                        if (check)
                        {
                            docViewModel.AddRow(row);
                            parameter.OnCommandCompleted?.Invoke(row);
                        }
                    }
                    catch (Exception ex)
                    {
                        Services.Messages.Error(this, new ErrorMessage(ex));
                    }
                });
            });
        }
    }
}
