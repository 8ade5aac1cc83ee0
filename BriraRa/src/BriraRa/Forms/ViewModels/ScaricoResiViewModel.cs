/*
 * Lists the stock records of the agent's unsaleable-goods warehouse as selectable rows and turns
 * the selected ones into one return document. Initialize loads the records on a background task
 * and assigns Items in one step. An observer on Items then refreshes IsEmpty, IsAllSelected and
 * whether the create command can run. The create command checks the profile option, asks for
 * confirmation, picks a document type, adds one row per selected item with non-zero stock, saves
 * the document and closes the modal page. Exceptions in both commands are reported through
 * App.Current.Messages.Error instead of escaping.
 */
using One;
using One.ViewModels;
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using LorleTec.Foundations;
using Xamarin.Forms;
using WarningException = One.Core.WarningException;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// Wraps one stock record as a list row. Initialize sets its selection and alternating row
    /// colour when the row is built.
    /// </summary>
    public class ScaricoResiItemViewModel : ViewModel
    {
        private Color backgroundColor;
        private bool isSelected;

        public ScaricoResiItemViewModel(ProgrSta progrSta)
        {
            ProgrSta = progrSta;
        }

        /// <summary>
        /// The create command reads Key.CodArt and Esis from this record to fill a document row.
        /// </summary>
        public ProgrSta ProgrSta { get; private set; }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set => SetAndNotifyIfChanged(ref backgroundColor, value);
        }

        public bool IsSelected
        {
            get => isSelected;
            set => SetAndNotifyIfChanged(ref isSelected, value);
        }
    }

    public class ScaricoResiViewModel : ViewModel
    {
        private ObservableCollection<ScaricoResiItemViewModel> items;
        private bool isEmpty;
        private bool isAllSelected;
        private string isEmptyText = "";

        public ScaricoResiViewModel(INavigation navigation)
        {
            Title = "Ribaltamento merce resa";
            // The can-execute check is IsNotEmpty. It is re-evaluated only when ChangeCanExecute
            // is called from the Items observer.
            CreateDocumentsCommand = new Command(async () =>
            {
                try
                {
                    // The option is checked before the selection, so a missing option produces the
                    // warning even when nothing is selected. The WarningException thrown below is
                    // caught at the end of the command and shown as an error.
                    var codDocProRibaltamento = App.Current.Options.CodDocProRibaltamento;
                    // Selected items with Esis 0 are left out. If Items is null, selectedItems is
                    // null, the Count test is false, and the user is asked to select an article.
                    var selectedItems = Items?.Where(item => item.IsSelected && item.ProgrSta.Esis != 0)?.ToList();
                    if (string.IsNullOrEmpty(codDocProRibaltamento))
                    {
                        throw new WarningException(
                            "Impostare l'opzione profilo documento per il ribaltamento merce invendibile (CodDocProRibaltamento)");
                    }
                    
                    if (selectedItems?.Count > 0)
                    {
                        // If the user picks "Annulla", nothing is created and the page stays open.
                        if (await App.Current.Messages.Query("Creare il documento di reso merce invendibile?", "Crea",
                                "Annulla"))
                        {
                            TbDocTipo tbDocTipo = null;
                            // Takes the types whose DocTipo equals "mm" ignoring case, then the
                            // one with the lowest IdIcona. For example, with IdIcona values 3 and
                            // 1, the type with 1 is chosen.
                            tbDocTipo = new TbDocTipoRepository(Application.Current.One).GetAll()
                                .Where(item => string.Compare(item.DocTipo, "mm", true) == 0).OrderBy(item => item.IdIcona).FirstOrDefault();
                            if (tbDocTipo != null)
                            {
                                // An AnaCod of 0 stops creation with a warning, because the header
                                // party key is built from it.
                                if (tbDocTipo.AnaCod != 0)
                                {
                                    // The key comes from DocTesKey.Next, using the type's company,
                                    // the current fiscal year and the type code. The party key
                                    // comes from the type's AnaTipo and AnaCod.
                                    var newDoc = Documento.New(new DocumentoOptions
                                    {
                                        DocKey = DocTesKey.Next(tbDocTipo.Key.Az, Application.Current.AnnoFiscaleCorrente, tbDocTipo.Key.Cod),
                                        AnagKey = new AnagKey(tbDocTipo.Key.Az, tbDocTipo.AnaTipo, tbDocTipo.AnaCod),
                                        DefaultQtyNrDec = Application.Current.QtyNumberOfDecimals
                                    });
                                    // The source warehouse on each row is the agent's
                                    // unsaleable-goods warehouse, falling back to the agent's own
                                    // warehouse when it is zero. Initialize reads stock with
                                    // the same fallback.
                                    var codMagInvendibile = App.Current.CurrentProfile.TbAgente.CodMagInvend;
                                    // Used only for rows whose CodMag is still 0 after NewRow.
                                    var codMagSede = App.Current.Options.CodMagSede;
                                    if (codMagInvendibile == 0)
                                    {
                                        codMagInvendibile = App.Current.CurrentProfile.TbAgente.CodMag;
                                    }

                                    //segue il nr e la serie del profilo
                                    newDoc.CodDocPro = codDocProRibaltamento;
                                    // Adds one row per selected item, in list order.
                                    foreach (var item in selectedItems)
                                    {
                                        var rig = newDoc.NewRow();
                                        rig.CodArt = item.ProgrSta.Key.CodArt;
                                        // A warehouse already set by NewRow is kept. CodMagSede is
                                        // used only when it is 0.
                                        if (rig.CodMag == 0)
                                        {
                                            rig.CodMag = codMagSede;
                                        }
                                        // If no warehouse is found at all, the exception aborts
                                        // the whole loop before Create runs, so no partial
                                        // document is saved.
                                        if (rig.CodMag == 0)
                                        {
                                            throw new WarningException($"Impossibile determinare il magazzino della sede, specificarlo nel magazzino del profilo documento {codDocProRibaltamento} oppure nell'opzione 'CodMagSede'");
                                        }
                                        // The counterpart warehouse is the unsaleable one, and the
                                        // quantity is the full Esis: a record with Esis 5 yields a
                                        // row with QtaMag 5.
                                        rig.CodMagContr = codMagInvendibile;
                                        rig.QtaMag = item.ProgrSta.Esis;
                                        newDoc.AddRow(rig);
                                    }
                                    
                                    var docRepository = new DocumentiRepository(App.Current.One);
                                    // Saved before the message and navigation. If Create throws,
                                    // the catch reports it and the page stays open.
                                    docRepository.Create(newDoc);
                                    App.Current.Messages.Info($"Ribaltamento creato nr. {newDoc.Key.Nr}/{newDoc.Key.Serie}. Eseguire un 'Invia & Ricevi' per trasmetterlo alla sede.");
                                    
                                    await navigation.PopModalAsync();
                                }
                                else
                                {
                                    App.Current.Messages.Warning(
                                        $"Il tipo documento di reso non ha l'anagrafica intestatario configurata, contattare l'assistenza.");
                                }
                            }
                            else
                            {
                                App.Current.Messages.Warning(
                                    $"Tipo documento di reso non configurato, contattare l'assistenza.");
                            }
                            
                        }
                    }
                    else
                    {
                        App.Current.Messages.Info("Selezionare almeno un articolo da rendere");
                    }
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            }, () => IsNotEmpty);

            // Closes the modal page without creating anything.
            CancelCommand = new Command(async () =>
            {
                try
                {
                    await navigation.PopModalAsync();
                }
                catch (Exception ex)
                {
                    App.Current.Messages.Error(ex);
                }
            });

            // Runs when Items changes, so IsEmpty, the command's availability and IsAllSelected
            // are recomputed together.
            this.Observe()
                .On(o => o.Items,
                    sender =>
                    {
                        IsEmpty = (Items?.Count ?? 0) == 0;
                        CreateDocumentsCommand.ChangeCanExecute();
                        // True only when no item is unselected. An empty collection gives true
                        // because Any finds nothing, and a null Items gives false.
                        IsAllSelected = Items != null && !Items.Any(item => !item.IsSelected);
                    });
        }

        public Command CancelCommand { get; private set; }
        
        public Command CreateDocumentsCommand { get; private set; }
        
        /// <summary>
        /// Setting IsEmpty also raises a change for IsNotEmpty, which is derived from it and has no
        /// field of its own.
        /// </summary>
        public bool IsEmpty
        {
            get => isEmpty;
            private set
            {
                if (SetAndNotifyIfChanged(ref isEmpty, value))
                {
                    NotifyPropertyChanged(() => IsNotEmpty);
                }
            }
        }
        
        public bool IsNotEmpty => !IsEmpty;
        
        public string IsEmptyText
        {
            get => isEmptyText;
            private set => SetAndNotifyIfChanged(ref isEmptyText, value);
        }
        
        public bool IsAllSelected
        {
            get => isAllSelected;
            set => SetAndNotifyIfChanged(ref isAllSelected, value);
        }
        
        public ObservableCollection<ScaricoResiItemViewModel> Items
        {
            get => items;
            private set => SetAndNotifyIfChanged(ref items, value);
        }

        public async Task Initialize()
        {
            // The using block ends the operation started by BeginOperation, even if loading
            // throws.
            using (BeginOperation("Lettura in corso"))
            {
                var items = await Task.Run<IList<ScaricoResiItemViewModel>>(() =>
                {
                    var list = new List<ScaricoResiItemViewModel>();
                    // Same warehouse fallback as in the create command, so the list and the
                    // document rows refer to the same warehouse.
                    var codMagInvend = App.Current.CurrentProfile.TbAgente.CodMagInvend;
                    if (codMagInvend == 0)
                    {
                        codMagInvend = App.Current.CurrentProfile.TbAgente.CodMag;
                    }
                    var rows = new ProgrStaRepository(App.Current.One).GetAll(App.Current.CurrentProfile.CodAz, codMagInvend, true);
                    foreach (var row in rows)
                    {
                        // Every row starts selected. The colour depends on the count before
                        // adding: the first row (count 0) is Transparent, the second WhiteSmoke,
                        // and so on.
                        list.Add(new ScaricoResiItemViewModel(row){IsSelected = true, BackgroundColor = list.Count % 2 == 0 ? Color.Transparent : Color.WhiteSmoke});
                    }

                    return list;
                });
                
                // Assigned after the await in one step, which fires the Items observer once for
                // the full list.
                Items = new ObservableCollection<ScaricoResiItemViewModel>(items);
            }
        }
    }
}
