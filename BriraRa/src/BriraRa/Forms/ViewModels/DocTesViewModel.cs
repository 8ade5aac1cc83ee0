/*
 * Item view model for one document header in a list. It exposes a Key and two commands, each
 * wrapped in a ViewModelCommandProxy bound to this item.
 */
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Forms.ViewsModels;
using One.Forms.Commands;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class DocTesViewModel : ItemViewModel<DocTesEntity>
    {

        public DocTesViewModel(INavigation navigation, DocumentListViewModel viewModel)
        {
            this.DeleteDocTesCommand = new ViewModelCommandProxy(this, new DeleteDocTesCommand(viewModel, this), null);
            // Receives no reference to this item, only navigation, true and null.
            this.CreateAndEditDocumentCommand = new ViewModelCommandProxy(this, new CreateAndEditDocumentCommand(navigation, true, null), null);
        }

        public string Key { get; internal set; }
        public ICommand CreateAndEditDocumentCommand { get; private set; }
        public ICommand DeleteDocTesCommand { get; private set; }
    }
}
