/*
 * Backs the header section of a document editing screen, working on the DocumentViewModel it is
 * given. Permission flags combine that document's modifiable state with the privilege fields of
 * the current profile's agent. Commands open modal search pages for document profile, customer,
 * destination, price list and agent, and write the chosen item's key back into DocViewModel.Doc.
 * The constructor reads Doc.Anag and Doc.AnagDest, so DocViewModel and its Doc must already be set
 * when this is built.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Xamarin.Forms;
using One;
using One.Core;
using One.Core.Data;
using One.Forms;
using One.Forms.Commands;
using One.Forms.ViewModels;
using BriraRa.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Repositories;
using One.ViewModels;


namespace BriraRa.Forms.ViewModels
{
    public class DocumentHeaderViewModel : One.ViewModels.ViewModel
    {
        private Xamarin.Forms.INavigation navigation;

        public DocumentViewModel DocViewModel { get; set; }

        public bool IsInit { get; set; }

        /// <summary>
        /// Any nonzero option value counts as enabled; the option is read again on every get.
        /// </summary>
        public bool CanEditDataDoc
        {
            get { return Application.Current.Options.EditDataDoc != 0; }
        }

        public bool HasPrivModAnag
        {
            get
            {
                // A null DocViewModel yields false through the null-conditional and ?? false, so
                // an agent privilege alone is never enough; the document must also be modifiable.
                // This flag and its sibling flags are computed on each read and raise no change
                // notification.
                if ((DocViewModel?.IsDocumentModifiable ?? false) && Application.Current.CurrentProfile.TbAgente.PrivModAnagra != 0)
                {
                    return true;
                }

                return false;
            }
        }
        public bool HasPrivDest
        {
            get
            {
                if ((DocViewModel?.IsDocumentModifiable ?? false) && Application.Current.CurrentProfile.TbAgente.PrivDest != 0)
                {
                    return true;
                }

                return false;
            }
        }
        public bool HasPrivList
        {
            get
            {
                if ((DocViewModel?.IsDocumentModifiable ?? false) && Application.Current.CurrentProfile.TbAgente.PrivList != 0)
                {
                    return true;
                }

                return false;
            }
        }
        public bool HasPrivAge
        {
            get
            {
                if ((DocViewModel?.IsDocumentModifiable ?? false) && Application.Current.CurrentProfile.TbAgente.PrivAge != 0)
                {
                    return true;
                }

                return false;
            }
        }
        public bool HasPrivTarga
        {
            get
            {
                // Based on the agent's PrivMag value.
                if ((DocViewModel?.IsDocumentModifiable ?? false) && Application.Current.CurrentProfile.TbAgente.PrivMag != 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Set only from CheckForAnagIssues, and without a change notification.
        /// </summary>
        public bool HasIssues
        {
            get; private set;
        }

        /// <summary>
        /// Starts as an empty string so the first CheckForAnagIssues call sees no previous issue.
        /// </summary>
        private string anagStatus = "";
        public string AnagStatus
        {
            get { return anagStatus; }
            private set
            {
                SetAndNotifyIfChanged(ref anagStatus, value);
            }
        }

        public DocumentHeaderViewModel(Xamarin.Forms.INavigation navigation, DocumentViewModel docViewModel)
        {
            this.navigation = navigation;

            DocViewModel = docViewModel;

            // Loads the profiles for this document type and the agent's profile class, then drops
            // every profile whose code matches, case-insensitively, some profile's CodCol; if
            // profile A has CodCol "b", profile B leaves the list.
            ChangeCodDocProCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>((command, arg) =>
            {
                var docTipo = docViewModel.Doc.TbDocTipo.DocTipo;
                var codCls = Application.Current.CurrentProfile.TbAgente.CodClsDocPro;
                var docPros = new TbDocProRepository(Application.Current.One).GetAll(docTipo, codCls).ToList();
                var docProCodCols = docPros.Where(item => !string.IsNullOrEmpty(item.CodCol)).Select(item => item.CodCol).Distinct().ToList();
                docPros.RemoveAll(item => docProCodCols.Any(codCol => string.Compare(codCol, item.Key.Cod, true) == 0));
                TbDocPro nullValue = null;
                var command1 = new Command<SearchCommandArgs>(args =>
                {
                    // Empty search text shows the whole filtered list; otherwise profiles whose
                    // Des contains the text, ignoring case.
                    if (string.IsNullOrEmpty(args.SearchText))
                    {
                        args.Results = docPros;
                    }
                    else
                    {
                        args.Results = docPros.Where(item => item.Des.Contains(args.SearchText, StringComparison.OrdinalIgnoreCase)).ToArray();
                    }
                });
                var command2 = new Command<SearchListViewModel>(viewModel =>
                {
                    DocViewModel.Doc.CodDocPro = ((TbDocPro)viewModel.SelectedItem).Key.Cod;
                });
                // The current profile is preselected only when its Des is not null; otherwise null
                // is passed as the current value.
                var searchPage = new SearchEntityPage(new SearchListViewModel(command1, command2, new Binding("Des"), docPros, (DocViewModel.Doc.TbDocPro.Des != null ? DocViewModel.Doc.TbDocPro : nullValue))
                {
                    Title = "Seleziona un profilo documento",
                    DetailBinding = new Binding("DocTipo"),
                    EmptyItem = new TbDocPro() { Des = "nessuno" },
                });
                // Nothing runs on cancel, so the document keeps its profile; only command2 assigns
                // CodDocPro.
                searchPage.Cancelled += (s, a) =>
                {
                };
                // The push is not awaited, so the command returns as soon as the modal page is
                // requested.
                this.navigation.PushModalAsync(new NavigationPage(searchPage));
            }));

            // On selection the customer code is stored, issues are recomputed, and the screen
            // title becomes e.g. "Cliente - <RagSoc> - <NrDoc>". The search command's CurrentValue
            // is then updated so the next search starts from the new customer.
            ChangeAnaCodCommand = new ViewModelCommandProxy(this, new SearchAnagCommand(this.navigation, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                DocViewModel.Doc.AnaCod = ((Anag)viewModel.SelectedItem).Key.Cod;
                HasIssues = CheckForAnagIssues();
                DocViewModel.Title = $"{Title} - {DocViewModel.Doc.Anag.RagSoc} - {DocViewModel.NrDoc}";
                (((ViewModelCommandProxy)ChangeAnaCodCommand).Command as SearchAnagCommand).CurrentValue = DocViewModel.Doc.Anag;
            }), DocViewModel.Doc.Anag));

            // Same pattern as the customer command: store the destination code, then refresh the
            // search command's current value through the proxy's wrapped command.
            ChangeCodDestCommand = new ViewModelCommandProxy(this, new SearchAnagDestCommand(this.navigation, Application.Current.One, new Command<SearchListViewModel>(viewModel =>
            {
                DocViewModel.Doc.CodDest = ((AnagDest)viewModel.SelectedItem).Key.Cod;
                (((ViewModelCommandProxy)ChangeCodDestCommand).Command as SearchAnagDestCommand).CurrentValue = DocViewModel.Doc.AnagDest;
            }), DocViewModel.Doc.AnagDest));

            // Clears the destination with an empty string, not null. Enabled only when a
            // destination is set and HasPrivDest holds.
            RemoveCodDestCommand = new Command(() =>
            {
                DocViewModel.Doc.CodDest = "";
                (((ViewModelCommandProxy)ChangeCodDestCommand).Command as SearchAnagDestCommand).CurrentValue = null;
            }, () => !string.IsNullOrEmpty(DocViewModel.Doc.CodDest) && HasPrivDest);

            // An empty PrivTbListini allows every price list; otherwise only listed codes remain,
            // so privileges {"01","03"} show just lists 01 and 03. Unlike HasPrivList, CanExecute
            // checks only PrivList, not whether the document is modifiable.
            ChangeCodListCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>((command, arg) =>
            {
                var privTbLists = Application.Current.CurrentProfile.TbAgente.PrivTbListini;
                var items = new TbListiniRepository(Application.Current.One).Query().ToArray()
                       .Where(item => privTbLists.Count() == 0 || privTbLists.Contains(item.Key.Cod)).ToArray();
                var command1 = new Command<SearchCommandArgs>(args =>
                {
                    if (string.IsNullOrEmpty(args.SearchText))
                    {
                        // Each search builds a new repository and queries again instead of reusing
                        // items.
                        args.Results = (new TbListiniRepository(Application.Current.One)).Query().ToArray().Where(item => privTbLists.Count() == 0 || privTbLists.Contains( item.Key.Cod)).ToArray();
                    }
                    else
                    {
                        // The description filter is applied on the query before ToArray; the
                        // privilege filter runs afterwards in memory.
                        args.Results = (new TbListiniRepository(Application.Current.One))
                            .Query().Where(item => item.Des.Contains(args.SearchText)).ToArray().Where(item => privTbLists.Count() == 0 || privTbLists.Contains(item.Key.Cod)).ToArray();
                    }
                });
                var command2 = new Command<SearchListViewModel>(viewModel =>
                {
                    DocViewModel.Doc.CodList = ((TbListino)viewModel.SelectedItem).Key.Cod;
                });
                var searchPage = new SearchEntityPage(new SearchListViewModel(command1, command2, new Binding("Des"), items, DocViewModel.Doc.TbListino)
                {
                    Title = "Seleziona un listino",
                });
                searchPage.Cancelled += (s, a) =>
                {
                };
                this.navigation.PushModalAsync(new NavigationPage(searchPage));
            }, args => Application.Current.CurrentProfile.TbAgente.PrivList != 0));

            // Every agent is offered, with no privilege-based filtering, and each row shows the
            // agent code as its detail.
            ChangeCodAgeCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>((command, arg) =>
            {
                var items = (new TbAgentiRepository(Application.Current.One)).GetAll();
                var command1 = new Command<SearchCommandArgs>(args =>
                {
                    if (string.IsNullOrEmpty(args.SearchText))
                    {
                        args.Results = (new TbAgentiRepository(Application.Current.One)).GetAll();
                    }
                    else
                    {
                        args.Results = (new TbAgentiRepository(Application.Current.One))
                            .Query().Where(item => item.Des.Contains(args.SearchText)).ToArray();
                    }
                });
                var command2 = new Command<SearchListViewModel>(viewModel =>
                {
                    DocViewModel.Doc.CodAge = ((TbAgente)viewModel.SelectedItem).Key.Cod;
                });

                var searchPage = new SearchEntityPage(new SearchListViewModel(command1, command2, new Binding("Des"), items, DocViewModel.Doc.TbAgente)
                {
                    Title = "Seleziona un agente",
                    DetailBinding = new Binding("Key.Cod"),
                })
                {
                };
                // Enabled only for agents with a nonzero PrivAge.
                this.navigation.PushModalAsync(new NavigationPage(searchPage));
            }, args => Application.Current.CurrentProfile.TbAgente.PrivAge != 0));

            IsInit = false;
            // Title must be set before a customer is chosen, because the customer command builds
            // the document title from it.
            Title = "Cliente";
            // HasIssues is worked out here and again whenever the customer is changed.
            HasIssues = CheckForAnagIssues();
        }

        /// <summary>
        /// Joins every customer validation message, stores the text in AnagStatus and reports
        /// whether issues have just appeared.
        /// </summary>
        private bool CheckForAnagIssues()
        {
            string previusIssue=AnagStatus??"";
            string currentIssue="";

            foreach (var issue in DocViewModel.Doc.GetValidationIssuesCliente())
            {
                currentIssue += issue.Message + ", ";
            }

            // TrimEnd removes any trailing commas and spaces as characters, so "A, B, " becomes
            // "A, B", and a message ending in a comma also loses it.
            AnagStatus = currentIssue.TrimEnd(", ".ToCharArray());

            // The final condition requires current issues, which cancels the second alternative,
            // so the result is true only when the previous status was empty and issues now exist.
            // Previous "" with current "X, " gives true; a later call with the same issue gives
            // false, since the previous status is then "X".
            return ((string.IsNullOrEmpty(previusIssue) && (!string.IsNullOrEmpty(currentIssue)) || (!string.IsNullOrEmpty(previusIssue) && string.IsNullOrEmpty(currentIssue))) && !string.IsNullOrEmpty(currentIssue));
        }

        public bool HasUnlimitedFido
        {
            get
            {
                // A FidoCon of zero or below counts as unlimited; a missing DocViewModel or Doc
                // gives false.
                if(this.DocViewModel!=null && this.DocViewModel.Doc!=null && this.DocViewModel.Doc.FidoCon<=0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// All commands are created once in the constructor. Five are wrapped in
        /// ViewModelCommandProxy, which the customer and destination handlers rely on when casting
        /// to reach their search command.
        /// </summary>
        public ICommand ChangeCodDocProCommand { get; private set; }
        public ICommand ChangeCodDestCommand { get; private set; }
        public ICommand ChangeAnaCodCommand { get; private set; }
        public ICommand ChangeCodListCommand { get; private set; }
        public ICommand ChangeCodAgeCommand { get; private set; }
        /// <summary>
        /// A plain Command, unlike the others, with its enablement tied to HasPrivDest and a set
        /// destination.
        /// </summary>
        public ICommand RemoveCodDestCommand { get; private set; }
    }
}
