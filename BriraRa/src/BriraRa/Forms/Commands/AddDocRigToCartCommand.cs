/*
 * Adds an article to the document as a new row straight away, with no editor. The row is built on
 * a background task with the article code and, for restock documents, the day's sales as quantity.
 * The acceptance check, any info messages and the AddRow call then run together on the main
 * thread.
 */
using System;
using System.Threading.Tasks;
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using BriraRa.Entities;
using System.Collections.Generic;

namespace BriraRa.Forms.Commands
{
    internal class AddDocRigToCartCommand : AsyncCommand<ArticoloViewModel>
	{
		private DocumentViewModel docViewModel;

		public AddDocRigToCartCommand(DocumentViewModel docViewModel) : base()
		{		
			this.docViewModel = docViewModel;
		}

		public override Task Execute(ArticoloViewModel parameter)
		{
			return Task.Run(() =>
			{
                try
                {
                    DocRig row;
                    ArticoloViewModel articolo = parameter;
                    if (this.docViewModel != null && this.docViewModel.Doc.CanModifyRows && articolo != null)
                    {
                        // The row keeps whatever quantity NewRow gave it unless the restock rule
                        // below applies.
                        row = docViewModel.Doc.NewRow();
                        row.CodArt = articolo.Articolo.Key.Cod;
                        // Se la causale è Reintegro quantità impostata a venduto del giorno
                        if (docViewModel.IsDocReintegro && articolo.DailySales > 0)
                        {
                            // Both quantities take the daily sales, so 5 units sold today gives a
                            // row with Qta and QtaMag of 5; zero or negative sales leave the row
                            // as created.
                            row.QtaMag = row.Qta = articolo.DailySales;
                        }
                        // Nothing waits on this callback, so its failures are shown through
                        // Services.Messages.Error instead of faulting the returned task.
                        Application.Current.InvokeOnMainThread(() =>
                        {
                            try
                            {
                                List<string> messages;
                                var check = docViewModel.CanAddItem(articolo, row.Qta, out messages);
                                if (messages.Count > 0)
                                {
                                    Services.Messages.Info(this, new One.Core.DisplayMessage
                                    {
                                        Message = String.Join(Environment.NewLine, messages)
                                    });
                                }
                                // Messages are shown even when the check fails, so the user sees
                                // why the row was refused.
                                if (check)
                                {
                                    docViewModel.AddRow(row);
                                }
                            }
                            catch (Exception ex)
                            {
                                Services.Messages.Error(this, new One.Core.ErrorMessage(ex));
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
		}	   
	}
}
