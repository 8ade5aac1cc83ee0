using System;
using One.Forms;
using BriraRa.Forms.ViewModels;
using BriraRa.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : TabbedPage
    {
        private ContactPageViewModel viewModel = null;

        private ContactPage()
        {
            InitializeComponent();
        }

        public ContactPage(ContactPageViewModel viewModel)
            : this()
        {
            // The toolbar item is removed, not just disabled, when activities may not be edited,
            // so the page never offers a command the user cannot run.
            if (!Application.Current.CanEditAttiv) ToolbarItems.Remove(toolbarItemNewAttiv);

            BindingContext = this.viewModel = viewModel;

            // Both tabs share this page's view model, so one Update refreshes both.
            Children.Add(new ContactInfoPage(viewModel));
            Children.Add(new CrmEventListPage(viewModel.CrmEventListPageViewModel));

            this.OnFirstAppearing(async sender =>
            {
                try
                {
                    await viewModel.Update();
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
        }

        private bool hasAppeared;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<object>(this, DataChangedMessage.AttivDataChangedMessage, OnAttivDataChanged);
            // Changes made while the page was hidden are picked up when it shows again.
            if (hasAppeared)
                OnAttivDataChanged(this);
            hasAppeared = true;
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<object>(this, DataChangedMessage.AttivDataChangedMessage);
            base.OnDisappearing();
        }

        // Any activity data change reloads the view model, so both tabs show the new activity.
        // Errors are reported rather than thrown, since an async handler has no caller to catch
        // them.
        private async void OnAttivDataChanged(object sender)
        {
            try
            {
                await viewModel.Update();
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
