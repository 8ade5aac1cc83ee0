/*
 * Shows a popup listing save, print, email and suspend actions chosen from flags on a
 * SaveOptionsViewModel, each row pairing a label with one of the model's commands. The public
 * constructor binds the model, builds the list and subscribes to the model's property changes.
 * Selecting a row runs its command with the model's current StorePdf value. The list is rebuilt
 * whenever StorePdf changes.
 */
using BriraRa.Forms.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveOptionsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private SaveOptionsPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the private constructor so the XAML controls, including listViewCommands,
        /// exist before UpdateCommands fills them.
        /// </summary>
        public SaveOptionsPopup(SaveOptionsViewModel optionsViewModel) : this()
        {
            BindingContext = optionsViewModel;

            UpdateCommands(optionsViewModel);
            optionsViewModel.PropertyChanged += OptionsViewModel_PropertyChanged;
        }

        /// <summary>
        /// Editable models always get Save, Save and Continue and Suspend, plus optional print and
        /// email rows, so at least three rows; non-editable models get only the optional rows and
        /// can end up with an empty list.
        /// </summary>
        private void UpdateCommands(SaveOptionsViewModel viewModel)
        {
            // Create commands to bind
            var commands = new List<CommandViewModel>();

            if (viewModel.IsEditable)
            {
                // Editable

                // Save
                commands.Add(new CommandViewModel { Text = viewModel.LabelSalvaText, Command = viewModel.SaveCommand });

                // Save and Continue
                commands.Add(new CommandViewModel { Text = viewModel.LabelSalvaAndContinuaText, Command = viewModel.SaveWithoutExitCommand });

                // Save and Print
                if (viewModel.IsSaveAndPrintAvailable)
                {
                    // PrintCommand and EmailCommand serve both the editable and non-editable
                    // branches; only the label differs.
                    commands.Add(new CommandViewModel { Text = viewModel.LabelSalvaAndStampaText, Command = viewModel.PrintCommand });
                }

                // Save and Email
                if (viewModel.IsSaveAndEmailAvailable)
                {
                    commands.Add(new CommandViewModel { Text = viewModel.LabelSalvaAndEmailText, Command = viewModel.EmailCommand });
                }

                // Suspend
                commands.Add(new CommandViewModel { Text = viewModel.LabelSospendiText, Command = viewModel.SuspendCommand });
            }
            else
            {
                // No Suspendable

                // No Save and Print
                if (viewModel.IsPrintAvailable)
                {
                    commands.Add(new CommandViewModel { Text = viewModel.LabelNoSalvaAndStampaText, Command = viewModel.PrintCommand });
                }

                // No Save and Email
                if (viewModel.IsNoSaveAndEmailAvailable)
                {
                    commands.Add(new CommandViewModel { Text = viewModel.LabelNoSalvaAndEmailText, Command = viewModel.EmailCommand });
                }
            }

            // Attach button commands to the view
            listViewCommands.ItemsSource = commands;
        }

        private void ListViewCommands_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Ignores null or unexpected selections, such as when the selection is cleared.
            if (e.SelectedItem is not CommandViewModel commandViewModel) return;

            try
            {
                // StorePdf is read when the row is selected, so the command gets the latest value.
                commandViewModel.Command.Execute((BindingContext as SaveOptionsViewModel).StorePdf);
            }
            catch (Exception ex)
            {
                // Errors thrown by a command are reported through the application messages instead
                // of leaving the event handler.
                Application.Current.Messages.Error(ex, null);
            }
        }

        private void OptionsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property leave the list as it is.
            if (e.PropertyName == nameof(SaveOptionsViewModel.StorePdf))
                UpdateCommands(sender as SaveOptionsViewModel);
        }

        private class CommandViewModel
        {
            public string Text { get; set; }

            public ICommand Command { get; set; }
        }
    }
}
