/*
 * Runs the call page, which joins a call (Chiamata) with its linked material document. The
 * constructor reads the call by key or builds a new one. It wraps the call in a
 * ChiamataEditPageViewModel and the existing or a new document in a ProductListPageViewModel.
 * Event handlers keep the document's customer equal to the call's customer and let the customer be
 * changed only while the document is unlocked. SaveAll writes the document first, then links or
 * unlinks it on the call, saves the call, and only then prints or sends the email.
 * lastSaveSucceeded carries the outcome to SaveCommand, which closes the page on success.
 */
using One;
using One.Core;
using One.Core.Data;
using One.Forms.Net;
using One.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using BriraRa.Entities;
using BriraRa.Constants;
using BriraRa.Messaging;
using BriraRa.Repositories;
using BriraRa.Forms.Commands;
using LorleTec.Core.Data;
using LorleTec.Core.Utils;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    public class ChiamataPageViewModel : ViewModel
    {
        INavigation navigation;
        /// <summary>
        /// Set to false at the start of every SaveAll and to true once the call is saved or needed
        /// no save; SaveCommand reads it to decide whether to close.
        /// </summary>
        bool lastSaveSucceeded;

        public ChiamataEditPageViewModel ChiamataEditPageViewModel { get; private set; }
        public ProductListPageViewModel ProductListPageViewModel { get; private set; }
        public BriraRa.Entities.Chiamata Chiamata { get; private set; }

        public CrmEventListPageBaseViewModel ParentCrmEventListPageBaseViewModel { get; private set; }
        public ChiamataBrowserPageViewModel ParentChiamataBrowserPageViewModel { get; private set; }

        
        /// <summary>
        /// A null chiamataKey creates a new call. A null anagKey leaves AnaCod at 0, which fails
        /// validation until a customer is chosen.
        /// </summary>
        public ChiamataPageViewModel(INavigation navigation, BriraRa.Entities.ChiamataKey chiamataKey, BriraRa.Entities.AnagKey anagKey, 
            DateTime? data, CrmEventListPageBaseViewModel parentCrmEventListPageBaseViewModel, ChiamataBrowserPageViewModel parentChiamataBrowserPageViewModel)
        {
            this.navigation = navigation;

            if (chiamataKey != null)
            {
                Chiamata = new ChiamateRepository(Application.Current.One).Read(chiamataKey);
            }
            else
            {
                // The new key combines the company code with the device id in "N" format; agent,
                // customer and date are filled in next.
                Chiamata = new BriraRa.Entities.Chiamata(ChiamataKey.CreateNewKey(Application.Current.One.CodAz, Application.Current.Config.DeviceId.ToString("N")));
                Chiamata.BindTo(Application.Current.One);
                Chiamata.CodAge = Application.Current.CurrentProfile.CodAge;
                Chiamata.AnaTipo = anagKey?.Tipo;
                Chiamata.AnaCod = anagKey?.Cod ?? 0;
                // A null date or one not after SqlDateMin makes the lifted comparison false, so
                // the current time is used.
                Chiamata.Data = data > SqlLiterals.SqlDateMin ? data.Value : System.DateTime.Now;
            }

            ParentCrmEventListPageBaseViewModel = parentCrmEventListPageBaseViewModel;
            ParentChiamataBrowserPageViewModel = parentChiamataBrowserPageViewModel;

            ChiamataEditPageViewModel = new ChiamataEditPageViewModel(navigation, Chiamata, parentCrmEventListPageBaseViewModel, parentChiamataBrowserPageViewModel);
            // ChiamataEditPageViewModel.Chiamata is the same instance as Chiamata, so this
            // subscription sees every edit made through the edit view model.
            ChiamataEditPageViewModel.Chiamata.PropertyChanged += Chiamata_PropertyChanged;;
            
            var opt = new DocumentoOptions();
            // Mandatory document fields come from a comma-separated option with empty entries
            // dropped, e.g. "A,,B" gives A and B.
            opt.UserMandatoryFields.AddRange(App.Current.Options.DocCampiObbligatori.Split(',', StringSplitOptions.RemoveEmptyEntries));
            opt.DefaultQtyNrDec = Application.Current.QtyNumberOfDecimals;            

            Documento doc = null;
            // An existing linked document is read from storage. Otherwise a new one gets the next
            // key for the company, the current fiscal year and the configured call document type,
            // and the call's customer.
            if (Chiamata.Doc?.Exists ?? false)
            {
                opt.DocKey = Chiamata.Doc.Key;
                doc = new DocumentiRepository(Application.Current.One).Read(Chiamata.Doc.Key);
            }
            else
            {
                opt.DocKey = BriraRa.Entities.DocTesKey.Next(Application.Current.One.CodAz, Application.Current.AnnoFiscaleCorrente, Application.Current.Options.ChiamataDocTipo);
                opt.AnagKey = Chiamata.Anag?.Key;
                doc = Documento.New(opt);
            }

            var docViewModel = new DocumentViewModel(navigation, doc, Chiamata);
            ProductListPageViewModel = new ProductListPageViewModel(navigation, docViewModel);
            ProductListPageViewModel.DocumentViewModel.Doc.PropertyChanged += Doc_PropertyChanged;
            
            // Starts the customer-change permission from the document's lock state;
            // Doc_PropertyChanged keeps it current afterwards.
            ChiamataEditPageViewModel.CanChangeAnag = !ProductListPageViewModel.DocumentViewModel.Doc.Bloccato;

            PrintCommand = new Command(() =>
            {
                // Fire-and-forget save then print; SaveAll reports its own errors, and the page
                // stays open either way.
                _ = SaveAll(true, false);
            });

            SaveCommand = new Command(() =>
            {
                Application.Current.InvokeOnMainThread(async () =>
               {
                   var actions = new List<string>();
                   actions.Add("Salva");
                   actions.Add("Salva e stampa");

                   // The email action is offered only when attachments are supported, so the list
                   // holds two or three entries.
                   if (Email.AreAttachmentsSupported)
                       actions.Add("Salva ed invia email");

                   // With no pending change on either the call or the document, the page closes
                   // without asking.
                   if (!Chiamata.IsDirty && !ProductListPageViewModel.DocumentViewModel.Doc.IsDirty)
                   {
                       ClosePage(false);
                   }
                   else
                   {
                       var options = await App.CurrentPage.DisplayActionSheet("Salvare la chiamata?", "Annulla", null, actions.ToArray());
                       if (!string.IsNullOrEmpty(options) && options != "Annulla")
                       {
                           try
                           {
                               // The chosen label is compared with the list entries: index 1
                               // prints, and index 2 emails only when the third entry exists.
                               await SaveAll(options == actions[1], actions.Count == 3 && options == actions[2]);
                               // The page closes only once the call has been saved; after a
                               // validation or save failure it stays open with the edits.
                               if (lastSaveSucceeded)
                                   ClosePage(false);
                           }
                           catch (Exception e)
                           {
                               Application.Current.Messages.Error(e);
                           }
                       }
                   }
               });
            });

            CloseCommand = new Command(() =>
            {
                // Closing from this command asks for confirmation when there are unsaved changes.
                ClosePage(true);
            });
        }

        void Doc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Bloccato")
            {
                ChiamataEditPageViewModel.CanChangeAnag = !ProductListPageViewModel.DocumentViewModel.Doc.Bloccato;
            }
        }

        private void Chiamata_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A customer change on the call is copied onto the document so both keep the same
            // customer, and the title is rebuilt to show the new name.
            if (e.PropertyName == "AnaTipo" || e.PropertyName == "AnaCod")
            {
                ProductListPageViewModel.DocumentViewModel.Doc.AnaTipo = ChiamataEditPageViewModel.Chiamata.AnaTipo;
                ProductListPageViewModel.DocumentViewModel.Doc.AnaCod = ChiamataEditPageViewModel.Chiamata.AnaCod;
                RefreshTitle();
            }
        }
        
        async Task SaveAll(bool print = false, bool email = false)
        {
            lastSaveSucceeded = false;
            try
            {
                // When the call has validation errors nothing is written, lastSaveSucceeded stays
                // false and no message is shown here.
                if (!ChiamataEditPageViewModel.HasErrors)
                {
                    if (ProductListPageViewModel.DocumentViewModel.Doc.IsDirty)
                    {
                        var docRepos = new DocumentiRepository(Application.Current.One);
                        if (ProductListPageViewModel.DocumentViewModel.Doc.Exists)
                        {
                            try
                            {
                                // An unlocked existing document left with no rows may be deleted
                                // after confirmation, and its link fields on the call are then
                                // cleared. If the user answers no, the document is not written,
                                // but the call is still saved. A locked document, or one that has
                                // rows, is updated instead.
                                if (!ProductListPageViewModel.DocumentViewModel.Doc.Bloccato && !ProductListPageViewModel.DocumentViewModel.Doc.HasRows)
                                {
                                    var res = await Application.Current.Messages.Query("Attenzione: sono stati eliminati tutti i materiali, il documento associato alla chiamata verrà eliminato. Procedere?", "Elimina", "No");
                                    if (res)
                                    {
                                        docRepos.Delete(ProductListPageViewModel.DocumentViewModel.Doc);
                                        MessagingCenter.Send<Application>(Application.Current, (new DocumentUpdatedMessage()));
                                        
                                        ChiamataEditPageViewModel.Chiamata.DocColTipo = "";
                                        ChiamataEditPageViewModel.Chiamata.DocColAnno = 0;
                                        ChiamataEditPageViewModel.Chiamata.DocColSerie = "";
                                        ChiamataEditPageViewModel.Chiamata.DocColNr = 0;
                                    }

                                }
                                else
                                {
                                    docRepos.Update(ProductListPageViewModel.DocumentViewModel.Doc);
                                    MessagingCenter.Send<Application>(Application.Current, (new DocumentUpdatedMessage()));
                                }
                            }
                            catch { throw; }
                        }
                        else
                        {
                            try
                            {

                                // A new document is created only if it has rows; its key parts are
                                // then copied onto the call's link fields.
                                if (ProductListPageViewModel.DocumentViewModel.Doc.HasRows)
                                {
                                    docRepos.Create(ProductListPageViewModel.DocumentViewModel.Doc);
                                    MessagingCenter.Send<Application>(Application.Current, (new DocumentCreatedMessage()));

                                    ChiamataEditPageViewModel.Chiamata.DocColTipo = ProductListPageViewModel.DocumentViewModel.Doc.Key.Tipo;
                                    ChiamataEditPageViewModel.Chiamata.DocColAnno = ProductListPageViewModel.DocumentViewModel.Doc.Key.Anno;
                                    ChiamataEditPageViewModel.Chiamata.DocColSerie = ProductListPageViewModel.DocumentViewModel.Doc.Key.Serie;
                                    ChiamataEditPageViewModel.Chiamata.DocColNr = ProductListPageViewModel.DocumentViewModel.Doc.Key.Nr;

                                }
                            }
                            catch { throw; }
                        }

                    }

                    // Saves the call only when it has changes; an unchanged call counts as sent.
                    // The edit view model's Save revalidates and returns false on failure.
                    bool chiamataMandata = !ChiamataEditPageViewModel.Chiamata.IsDirty ? true : await ChiamataEditPageViewModel.Save();

                    if (chiamataMandata)
                    {
                        // Success is recorded before printing or emailing, so a failure in those
                        // steps still lets SaveCommand close the page.
                        lastSaveSucceeded = true;
                        if (print)
                        {
                            try
                            {
                                // A print failure is reported, but it does not undo the saved
                                // data.
                                await ChiamataUtils.Print(navigation, ChiamataEditPageViewModel.Chiamata, this.ProductListPageViewModel.DocumentViewModel.Doc);
                            }
                            catch (Exception e)
                            {
                                Application.Current.Messages.Error(e);
                            }
                        }
                        else if (email)
                        {
                            // Exports the call and its document to a file. The finally block
                            // deletes that file after the email is sent or fails.
                            var fileName = await ChiamataUtils.ExportDocument(navigation, ChiamataEditPageViewModel.Chiamata, this.ProductListPageViewModel.DocumentViewModel.Doc);
                            try
                            {
                                var chiamata = this.Chiamata;
                                var filename = ChiamataUtils.GetFilename(chiamata);

                                if (Email.AreAttachmentsSupported)
                                {
                                    var subject = StandardStringTagsProvider.ReplaceEmailTags(App.Current.Options.ChiamataEmailSubject, chiamata);
                                    var body = StandardStringTagsProvider.ReplaceEmailTags(App.Current.Options.ChiamataEmailBody, chiamata);
                                    var name = $"{filename}.pdf";

                                    // Sends to the call customer's email, with the configured Cc,
                                    // the tag-replaced subject and body, and the exported file
                                    // attached as a PDF named after the call.
                                    await Email.SendMessage(
                                        this.Chiamata.Anag.Email,
                                        App.Current.Options.EmailCc, null,
                                        subject, body,
                                        Email.Attachment.From(fileName, "application/pdf", name));
                                }
                                else
                                    throw new System.ComponentModel.WarningException("Nessun servizio email configurato");
                            }
                            finally
                            {
                                System.IO.File.Delete(fileName);
                            }
                        }

                        
                    }
                }
            }
            catch (Exception e)
            {
                // Every error in the save chain ends here and is reported, not rethrown, so the
                // caller's own catch does not see it.
                Application.Current.Messages.Error(e);
            }
        }

        public void ClosePage(bool confirm)
        {
            // Confirmation is asked only when confirm is true and there is a pending change on the
            // call or the document; otherwise the page is popped directly on the main thread.
            if (confirm && (Chiamata.IsDirty || ProductListPageViewModel.DocumentViewModel.Doc.IsDirty))
            {
                Application.Current.Messages.Query("Chiudere perdendo le modifiche effettuate?", "Non chiudere", "Chiudi senza salvare", null, () =>
                {
                    Application.Current.InvokeOnMainThread(async () =>
                    {
                        await navigation.PopAsync();
                    });
                });
            }
            else
            {
                Application.Current.InvokeOnMainThread(async () =>
                {
                    await navigation.PopAsync();
                });
            }
        }


        string titlePrefix = "";


        /// <summary>
        /// Stores the prefix so later rebuilds, such as after a customer change, keep it.
        /// </summary>
        public void RefreshTitle(string titlePrefix)
        {
            this.titlePrefix = titlePrefix;
            RefreshTitle();
        }

        void RefreshTitle()
        {
            // E.g. prefix "" with key number 12 and customer name X gives "Chiamata Nr. 12 - X";
            // the name is added only when AnaCod is above 0.
            Title = $"{this.titlePrefix}Chiamata Nr. { ChiamataEditPageViewModel.Chiamata?.Key?.Nr }";
            if (ChiamataEditPageViewModel.Chiamata?.AnaCod > 0)
            {
                Title = Title + $" - {ChiamataEditPageViewModel.Chiamata?.Anag?.RagSoc}";
            }
        }

        public ICommand PrintCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
    }
}
