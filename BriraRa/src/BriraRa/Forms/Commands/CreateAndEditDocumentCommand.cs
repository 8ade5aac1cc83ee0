/*
 * Starts a new document, activity or service call for a customer record (Anag) or a contact
 * (Contatto). It builds button labels from the enabled document types, doubled per numbering
 * series when a second series is set, then appends Attività and Chiamata entries when allowed.
 * With one entry the action runs at once. With several, an action sheet is shown on the main
 * thread and the background task blocks for the choice, then maps the label back to a document
 * type and series. New documents are made with Documento.New and opened modally by the base
 * PresentDocumentCommand.
 */
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BriraRa.Entities;
using Xamarin.Forms;
using BriraRa.Forms.ViewModels;
using One.Core;

namespace BriraRa.Forms.Commands
{
    internal class CreateAndEditDocumentCommand : PresentDocumentCommand
    {
        private ChiamataBrowserPageViewModel chiamataBrowserPageViewModel;
        /// <summary>
        /// When false and the customer's default document type is among the enabled ones, only that
        /// type is offered.
        /// </summary>
        private bool allDocs;

        /// <summary>
        /// The browser view model is only passed on to ChiamataNewCommand for new service calls and
        /// may be null.
        /// </summary>
        public CreateAndEditDocumentCommand(INavigation navigation, bool allDocs, ChiamataBrowserPageViewModel chiamataBrowserPageViewModel = null) : base(navigation)
        {
            this.chiamataBrowserPageViewModel = chiamataBrowserPageViewModel;
            this.allDocs = allDocs;
        }

        public override bool CanExecute(object parameter)
        {
            return
                base.CanExecute(parameter);
        }

        public override Task Execute(object parameter)
        {
            return Task.Run(async () =>
            {
                Anag anag = parameter as Anag;
                Contatto contatto = parameter as Contatto;

                // Any other parameter type, or null, is ignored without a message.
                if (anag == null && contatto == null)
                {
                    return;
                }

                List<TbDocTipo> docTypes = null;
                List<string> buttons = new List<string>();

                if (anag != null)
                {
                    // For a customer, activities are created against its Lead contact.
                    contatto = anag.Lead;
                    docTypes = new TbDocTipoRepository(Application.Current.One).GetTipiDocAbilitati();

                    // Narrowing happens only if the default type is actually enabled; otherwise
                    // every enabled type stays.
                    if (!allDocs && docTypes.FirstOrDefault(x => x.Key.Cod == anag.CodDocTipo) != null)
                    {
                        docTypes = docTypes.Where(x => x.Key.Cod == anag.CodDocTipo).ToList();
                    }

                    // With a second series configured, each type except FV and PV (compared
                    // case-insensitively) gets two labels, e.g. "Ordine (A)" and "Ordine (B)" for
                    // series A and B; FV and PV keep one plain label.
                    if (!String.IsNullOrEmpty(Application.Current.CurrentProfile.TbAgente.PropSerie2))
                    {
                        foreach (var docType in docTypes)
                        {
                            if (String.Compare(docType.DocTipo, "FV", true) != 0 && String.Compare(docType.DocTipo, "PV", true) != 0)
                            {
                                buttons.Add(docType.Des + " (" + Application.Current.CurrentProfile.TbAgente.PropSerie + ")");
                                buttons.Add(docType.Des + " (" + Application.Current.CurrentProfile.TbAgente.PropSerie2 + ")");
                            }
                            else
                            {
                                buttons.Add(docType.Des);
                            }
                        }
                    }
                    else
                    {
                        buttons.AddRange(docTypes.Select(tipoDoc => tipoDoc.Des).ToList());
                    }
                }

                // -1 means the entry was not added; the stored position lets the chosen label be
                // recognised as activity or call.
                var eventButtonIndex = -1;
                var chiamButtonIndex = -1;
                // Activities need edit rights and a contact that already exists.
                if (Application.Current.CanEditAttiv && contatto?.Exists == true)
                {
                    buttons.Add("Attività");
                    eventButtonIndex = buttons.Count - 1;
                }

                // Chiamata Assitenza
                if (Application.Current.CanEditChiam)
                {
                    if (anag?.Exists == true)
                    {
                        buttons.Add("Chiamata");
                        chiamButtonIndex = buttons.Count - 1;
                    }
                }

                // With no entries at all, the else branch tells the user nothing is configured for
                // the agent.
                if (buttons.Count > 0)
                {
                    if (buttons.Count == 1)
                    {
                        // A single entry skips the action sheet; if it is neither activity nor
                        // call, it is the only document type and no series split happened.
                        if (eventButtonIndex == 0)
                        {
                            // Attività
                            await this.CreateAndEditEvent(contatto);                                                        
                        }
                        else if (chiamButtonIndex == 0)
                        {
                            // Chiamata Asssistenza
                            await this.CreateAndEditChiam(anag);
                        }
                        else
                        {
                            // Documento
                            TbDocTipo tbDocTipo = docTypes.First();
                            // With no series to choose, the default-series key overload is used.
                            DocumentoOptions op = new DocumentoOptions
                            {
                                DocKey = DocTesKey.Next(tbDocTipo.Key.Az, Application.Current.AnnoFiscaleCorrente, tbDocTipo.Key.Cod),
                                AnagKey = anag.Key,
                                DefaultQtyNrDec = Application.Current.QtyNumberOfDecimals
                            };
                            // Mandatory fields come from a comma-separated option with empty
                            // entries dropped, e.g. "Pagamento,,Destinazione" gives two fields.
                            op.UserMandatoryFields.AddRange(App.Current.Options.DocCampiObbligatori.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                            var doc = Documento.New(op);

                            await base.Execute(doc);
                        }
                    }
                    else
                    {
                        TbDocTipo itemDocType = null;
                        TaskCompletionSource<String> tsc = new TaskCompletionSource<string>();
                        // The action sheet must run on the main thread; its answer is handed back
                        // through the completion source.
                        Application.Current.InvokeOnMainThread(async () =>
                        {
                            try
                            {
                                string action = await App.CurrentPage.DisplayActionSheet("Nuovo", "Annulla", null, buttons.ToArray());
                                tsc.SetResult(action);
                            }
                            catch (Exception ex)
                            {
                                tsc.SetException(ex);
                            }
                        });
                        var index = 0;
                        foreach (var button in buttons)
                        {
                            // Result blocks this background task until the user answers; choosing
                            // Annulla matches no label, so nothing is created.
                            if (tsc.Task.Result == button)
                            {
                                if (index == eventButtonIndex)
                                {
                                    // Attività
                                    await this.CreateAndEditEvent(contatto);                                    
                                    break;
                                }
                                else if (index == chiamButtonIndex)
                                {
                                    // Chiamata
                                    await this.CreateAndEditChiam(anag);
                                    break;
                                }

                                string documentSerie = "";
                                string buttonTipo = "";
                                // For "Ordine (A)", start is 7 and end 9, giving series "A" and
                                // type label "Ordine", the space before the parenthesis being
                                // dropped by start - 1.
                                int start = button.LastIndexOf('(');
                                int end = button.LastIndexOf(')');
                                // A label equal to a type description is used whole, so
                                // descriptions that contain parentheses themselves, as the single
                                // FV or PV labels may, are not split.
                                if (start != -1 && end > start && !docTypes.Any(q => q.Des == button))
                                {
                                    documentSerie = button.Substring(start + 1, end - (start + 1));
                                    buttonTipo = button.Substring(0, start - 1);
                                }
                                else
                                {
                                    buttonTipo = button;
                                }

                                // First throws if no description matches; when several types share
                                // a description, the first one is taken.
                                itemDocType = docTypes.First(q => q.Des == buttonTipo);

                                if (itemDocType != null)
                                {
                                    // The series overload takes its arguments in a different order
                                    // (company, type, year, series) from the default one (company,
                                    // year, type).
                                    DocTesKey docKey = null;
                                    if (!String.IsNullOrEmpty(documentSerie))
                                    {
                                        docKey = DocTesKey.Next(itemDocType.Key.Az, itemDocType.Key.Cod, Application.Current.AnnoFiscaleCorrente, documentSerie);
                                    }
                                    else
                                    {
                                        docKey = DocTesKey.Next(itemDocType.Key.Az, Application.Current.AnnoFiscaleCorrente, itemDocType.Key.Cod);
                                    }
                                    DocumentoOptions op = new DocumentoOptions
                                    {
                                        DocKey = docKey,
                                        AnagKey = anag.Key,
                                        DefaultQtyNrDec = Application.Current.QtyNumberOfDecimals
                                    };
                                    op.UserMandatoryFields.AddRange(App.Current.Options.DocCampiObbligatori.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                                    var doc = Documento.New(op);
                                    await base.Execute(doc);
                                }

                                // Only the first matching label is acted on.
                                break;
                            }

                            ++index;
                        }
                    }
                }
                else
                {
                    // The message names the agent by description and code.
                    Application.Current.InvokeOnMainThread(() =>
                    {
                        Application.Current.Messages.Info(String.Format("Nessun tipo documento,attività o chiamata configurato per l'agente: {0} ({1})", Application.Current.CurrentProfile.TbAgente.Des, Application.Current.CurrentProfile.TbAgente.Key.Cod));
                    });
                }
            });
        }

        /// <summary>
        /// Opens a new activity for the contact only when EventNewCommand allows it; otherwise
        /// nothing happens.
        /// </summary>
        private async Task CreateAndEditEvent(Contatto contatto)
        {
            EventNewCommand newEvent = new EventNewCommand(this.navigation, contatto.Key);
            if (newEvent.CanExecute(null))
            {
                await newEvent.Execute(null);
            }           
        }

        /// <summary>
        /// Same pattern for a new service call on the customer, passing the browser view model
        /// along.
        /// </summary>
        private async Task CreateAndEditChiam(Anag anag)
        {
            // Chiamata
            ChiamataNewCommand newChiam = new ChiamataNewCommand(this.navigation, this.chiamataBrowserPageViewModel, anag.Key);
            if (newChiam.CanExecute(null))
            {
                await newChiam.Execute(null);
            }            
        }
    }
}
