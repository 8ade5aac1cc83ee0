/*
 * Splits a set of document headers into an unfulfilled and a fulfilled group, each with its total,
 * for a grouped list. GroupDocuments builds the DocTesViewModel rows, which share one edit
 * command, adds only non-empty groups and sets IsEmpty. Removal goes through GetGroupIndex,
 * isValidIndex and RemoveDocFromCollection: the row is dropped, the key is filtered out of docs,
 * and the group is either removed or has its total recomputed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using One.ViewModels;
using One.Common.Constants;
using One.Common.ViewModels;
using One.Forms.Commands;
using Xamarin.Forms;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Exceptions;
using BriraRa.Repositories;
using BriraRa.Forms.Commands;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.ViewsModels
{
    public class DocumentListViewModel : ViewModel
    {
        bool isEmpty = default(bool);

        ObservableCollection<GroupedItemsViewModel<DocTesViewModel>> groupedDocuments;

        decimal totEvasiValue = default;

        decimal totInevasiValue = default;

        GroupedItemsViewModel<DocTesViewModel> docInevasi;

        GroupedItemsViewModel<DocTesViewModel> docEvasi;

        private IEnumerable<DocTesEntity> docs;

        Xamarin.Forms.INavigation navigation;
        private ICommand editDocumentCommand;

        public DocumentListViewModel(Xamarin.Forms.INavigation navigation, DocumentBrowserViewModel viewModel, string subtitle = null)
        {

            this.navigation = navigation;

            docs = new List<DocTesEntity>();

            // The title uses the first document's type description when there is one; otherwise it
            // is the fixed "Documenti", with the subtitle appended in both cases.
            DocTesEntity docTes = (from d in docs select d).FirstOrDefault();
            if (docTes == null)
            {
                Title = "Documenti" + (subtitle == null ? "" : " - " + subtitle);
            }
            else
            {
                Title = new TbDocTipoRepository(Application.Current.One).Read(new TbDocTipoKey(docTes.Key.Az, docTes.Key.Tipo)).Des + (subtitle == null ? "" :  " - " + subtitle);
            }

            // One command instance is shared by every row built in GroupDocuments, so it must
            // exist before grouping.
            editDocumentCommand = new EditDocumentCommand(navigation);

            groupedDocuments = new ObservableCollection<GroupedItemsViewModel<DocTesViewModel>>();

            GroupDocuments(docs);
        }

        public bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                if (SetAndNotifyIfChanged(ref isEmpty, value))
                {
                    // IsNotEmpty is derived, so it is announced only when IsEmpty actually
                    // changes.
                    NotifyPropertyChanged(() => IsNotEmpty);
                }
            }
        }

        public bool IsNotEmpty
        {
            get { return !IsEmpty; }
        }

        public GroupedItemsViewModel<DocTesViewModel> DocInevasi
        {
            get { return docInevasi; }
            set
            {
                if (docInevasi != value)
                {
                    docInevasi = value;
                    NotifyPropertyChanged(nameof(DocInevasi));
                    // Each group is also an element of GroupedDocuments, so replacing one
                    // announces the collection too.
                    NotifyPropertyChanged(() => GroupedDocuments);
                }
            }
        }

        public GroupedItemsViewModel<DocTesViewModel> DocEvasi
        {
            get { return docEvasi; }
            set
            {
                if (docEvasi != value)
                {
                    docEvasi = value;
                    NotifyPropertyChanged(nameof(DocEvasi));
                    NotifyPropertyChanged(() => GroupedDocuments);
                }
            }
        }

        public ObservableCollection<GroupedItemsViewModel<DocTesViewModel>> GroupedDocuments
        {
            get { return groupedDocuments; }
            set
            {
                if (groupedDocuments != value)
                {
                    groupedDocuments = value;
                    NotifyPropertyChanged(nameof(GroupedDocuments));
                }
            }
        }

        /// <summary>
        /// Adds to groupedDocuments as it stands, without clearing it, and sets the group fields
        /// directly without change notifications.
        /// </summary>
        private void GroupDocuments(IEnumerable<DocTesEntity> docs)
        {
            docInevasi = new GroupedItemsViewModel<DocTesViewModel>("inevasi");
            docEvasi = new GroupedItemsViewModel<DocTesViewModel>("evasi");
            totEvasiValue = 0;
            totInevasiValue = 0;

            foreach (DocTesEntity document in docs)
            {
                if (document.IsEvas)
                {
                    DocTesViewModel dtVM = new DocTesViewModel(navigation, this)
                    {
                        Text = GetDocumentText(document),
                        Detail = GetDocumentValue(document),
                        TapCommand = editDocumentCommand,
                        Value = document,
                        Key = "evasi"
                };
                    docEvasi.Add(dtVM);
                    // Running totals use each document's Totale, e.g. fulfilled docs of 100 and
                    // 50.5 give a fulfilled total of 150.5.
                    totEvasiValue += document.Totale;
                }
                else
                {
                    DocTesViewModel dtVM = new DocTesViewModel(navigation, this)
                    {
                        Text = GetDocumentText(document),
                        Detail = GetDocumentValue(document),
                        TapCommand = editDocumentCommand,
                        Value = document,
                        Key = "inevasi"
                    };
                    docInevasi.Add(dtVM);
                    totInevasiValue += document.Totale;
                }
            }
            // Unfulfilled goes in first, so with both groups present it sits at index 0 and
            // fulfilled at 1; an empty group is never added.
            if (docInevasi.Count > 0)
            {
                docInevasi.Text = string.Format("Totale documenti inevasi:\t");
                docInevasi.GroupTotal = totInevasiValue.ToString(Application.Current.MoneyDisplayFormatEuro);
                groupedDocuments.Add(docInevasi);
            }

            if (docEvasi.Count > 0)
            {
                docEvasi.Text = string.Format("Totale documenti evasi:\t");
                docEvasi.GroupTotal = totEvasiValue.ToString(Application.Current.MoneyDisplayFormatEuro);
                groupedDocuments.Add(docEvasi);
            }
            // Set after both groups are considered, so the flag matches the final group count.
            IsEmpty = groupedDocuments.Count == 0;
        }

        public string GetGroupText(string evaso, short codAz, string tipo)
        {

            //ordini
            string text = String.Format("Documento (tipo '{0}') non supportato", tipo);

            // An unknown type keeps the "not supported" text and the evaso word passed in.
            TbDocTipo docTipo = new TbDocTipoRepository(Application.Current.One).Read(new TbDocTipoKey(codAz, tipo));
            if (docTipo.Exists)
            {
                
                text = docTipo.Des;
                // If the description ends in "i" the passed word is kept; otherwise it becomes
                // "evase".
                if (!text.EndsWith("i"))
                {
                    evaso = "evase";
                }
            }

            return string.Format("{0} {1}", text, evaso);
        }

        private string GetDocumentText(DocTesEntity doc)
        {
            string stato = "";

            // Number 12, series "A", year Y, date D gives "12/A Y del D"; an empty series drops
            // the "/A" part, and stato adds nothing.
            return string.Format("{0}{1} {2} del {3:d}{4}", doc.Key.Nr, string.IsNullOrEmpty(doc.Key.Serie) ? "" : "/" + doc.Key.Serie, doc.Key.Anno, doc.Data, stato );
        }

        private string GetDocumentValue(DocTesEntity doc)
        {
            // Row amounts use FORMAT_IMPORTO with a euro prefix, while group totals use
            // MoneyDisplayFormatEuro.
            return string.Format("€ {0:" + DisplayFormats.FORMAT_IMPORTO + "}", doc.Totale);
        }

        /// <summary>
        /// Returns the position of the group with the given key, or -1; after a group is removed,
        /// later groups shift down by one, so the index must be looked up again.
        /// </summary>
        public int GetGroupIndex(ObservableCollection<GroupedItemsViewModel<DocTesViewModel>> groupedDocuments, string key)
        {
            int count = 0;
            foreach (GroupedItemsViewModel<DocTesViewModel> item in groupedDocuments)
            {
                if (item.Key == key)
                {
                    return count;
                }
                count++;
            }
            return -1;
        }

        public void RemoveDocFromCollection(int groupIndex, int index, DocTesViewModel docTesViewModel)
        {
            // groupIndex and index must be valid, as isValidIndex checks for index; a bad value
            // throws from the collection.
            groupedDocuments[groupIndex].RemoveAt(index);
            // Removes every entry in docs whose key equals the removed row's key.
            docs = docs.Where(u => u.Key != docTesViewModel.Value.Key).ToList();
            // An emptied group is removed entirely so no header with a zero total stays in the
            // list; IsEmpty is not updated here.
            if (hasNoDocumentsInGroup(groupIndex))
            {
                groupedDocuments.RemoveAt(groupIndex);
            }
            else
            {
                RefreshTotals(groupIndex);
            }
        }

        public bool isValidIndex(int index, int groupIndex)
        {
            // Only index is bounds-checked; groupIndex must already be valid or the indexer
            // throws.
            if (index >= 0 && index < groupedDocuments[groupIndex].Count)
            {
                return true;
            }
            return false;
        }

        //----
        //METODI PRIVATI
        // ---

        /// <summary>
        /// Ricalcolo totali di una sezione nel caso si elimini un  documento
        /// </summary>
        private void RefreshTotals(int groupIndex)
        {
            // Only the displayed GroupTotal is rebuilt; the totEvasiValue and totInevasiValue
            // fields keep their earlier sums.
            decimal n;
            n = 0;
            foreach (var z in groupedDocuments[groupIndex])
            {
                n += z.Value.Totale;
            }
            groupedDocuments[groupIndex].GroupTotal = n.ToString(Application.Current.MoneyDisplayFormatEuro);
        }

        /// <summary>
        /// Chiede se ci sono documenti nel gruppo
        /// </summary>
        /// <returns><c>true</c>, se non ci sono documenti, <c>false</c> otherwise.</returns>
        /// <param name="index">Index.</param>
        private bool hasNoDocumentsInGroup(int index)
        {
            if (groupedDocuments[index].Count == 0)
            {
                return true;
            }
            return false;
        }


    }
}
