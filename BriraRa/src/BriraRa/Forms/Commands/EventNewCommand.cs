using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Opens the editor of a new activity: for a contact, or proposed at a date of the agenda
    /// whose list is refreshed after the save.
    /// </summary>
    class EventNewCommand : AsyncCommand<object>
    {
        INavigation navigation;
        ContattoKey contattoKey;
        CrmEventListPageBaseViewModel parentViewModel;
        DateTime? dataPre;

        public EventNewCommand(INavigation navigation, ContattoKey contattoKey)
        {
            this.navigation = navigation;
            this.contattoKey = contattoKey;
        }

        public EventNewCommand(INavigation navigation, CrmEventListPageBaseViewModel parentViewModel, DateTime dataPre)
        {
            this.navigation = navigation;
            this.parentViewModel = parentViewModel;
            this.dataPre = dataPre;
        }

        public override Task Execute(object parameter)
        {
            return OnMainThread(() => navigation.PushAsync(new CrmScheduleEventEditPage(contattoKey != null
                ? new CrmScheduleEventEditPageViewModel(navigation, parentViewModel, contattoKey)
                : new CrmScheduleEventEditPageViewModel(navigation, parentViewModel, dataPre))));
        }
    }
}
