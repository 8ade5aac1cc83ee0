/*
 * Shows a list of deadlines from a ScadenListViewModel and switches its row layout between
 * portrait and landscape cells as the page's width changes. The private constructor sets up the
 * template selector, the tap handling and an optional toolbar item bound to the view model. The
 * public constructor then attaches the view model as binding context and hooks its Saving event.
 * OnSizeAllocated drives the selector's IsPortrait flag, and the back button is held while the
 * view model has pending edits or deletions.
 */
using BriraRa.Forms.ViewModels;
using BriraRa.Forms.ViewCells;
using System.Collections.Generic;
using One.Forms;

using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms {
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class ScadenListPage: ContentPage {
        double width;
        double height;
        ListViewScadenDatatemplateSelector dataTemplateSelector;


        ScadenListPage() {
			InitializeComponent();
            // The same selector instance is kept in a field so OnSizeAllocated can flip its
            // IsPortrait flag later.
            listViewDeadlines.ItemTemplate = dataTemplateSelector = new ListViewScadenDatatemplateSelector();
            listViewDeadlines.ItemSelected += ListViewScadens_ItemSelected;

            if( Application.Current.CanEmitPayments ) {
                var toolbarRegistra = new ToolbarItem() {
                };
                toolbarRegistra.SetBinding( MenuItem.IconImageSourceProperty, $"{nameof( ScadenListViewModel.RegistraToolbarIcon )}" );
                toolbarRegistra.SetBinding( MenuItem.TextProperty, $"{nameof( ScadenListViewModel.RegistraToolbarText )}" );
                toolbarRegistra.SetBinding( MenuItem.CommandProperty, $"{nameof( ScadenListViewModel.RegistraToolbarCommand )}" );
                ToolbarItems.Insert( 0, toolbarRegistra );
            }

            // These starting sizes are what the first OnSizeAllocated call compares against.
            this.width = this.Width;
            this.height = this.Height;
        }

        protected override void OnSizeAllocated( double width, double height ) { 
            // The old width is read before base.OnSizeAllocated runs, so it reflects the previous
            // allocation.
            double oldWidth = this.width;
            base.OnSizeAllocated( width, height );
            if( object.Equals( this.width, width ) && object.Equals( this.height, height ) ) {
                return;
            } else {
                this.width = width;
                this.height = height;
                // Only a width change re-templates; a height-only change just updates the stored
                // size. Rotating from 400x800 to 800x400 gives IsPortrait = 800 < 400 = false, so
                // landscape cells are used.
                if( !object.Equals( width, oldWidth ) ) {
                    this.dataTemplateSelector.IsPortrait = width < height;
                    var source = this.listViewDeadlines.ItemsSource;
                    // Clearing and restoring ItemsSource makes the list create its cells again, so
                    // the selector runs once more with the new flag.
                    this.listViewDeadlines.ItemsSource = null;
                    this.listViewDeadlines.ItemsSource = source;
                }
            }
        }

		public ScadenListPage( ScadenListViewModel viewModel ) : this() {
            this.BindingContext = ViewModel = viewModel;
            viewModel.Saving += ViewModel_Saving;
            // The print toolbar item stays only when PrintCommand can execute with a null
            // parameter.
            if( !viewModel.PrintCommand.CanExecute( null ) ) {
                this.ToolbarItems.Remove( toolbarPrint );
            }
        }

        void ViewModel_Saving( object sender, DisplayOption e ) {
            e.SelectedAction = this.DisplayActionSheet( "Salvare la scadenza?", "Sospendi", null, e.Actions );
        }

        protected override bool OnBackButtonPressed() {
            // Returning true cancels the back navigation while edits or deletions are pending; the
            // query callback leaves edit mode without closing the page.
            if( this.ViewModel.EditedScadenPags.Count > 0 || this.ViewModel.ScadenPagsToDelete.Count > 0 ) {
                Application.Current.Messages.Query( "Annullare la registrazione degli incassi", "Si", "No", ( ) => {
                    this.ViewModel.ListIsInEditMode = false;
                } );
                return true;
            } else {
                return base.OnBackButtonPressed();
            }
        }

        public BriraRa.Forms.ViewModels.ScadenListViewModel ViewModel { get; private set; }
        class ListViewScadenDatatemplateSelector : DataTemplateSelector {

            DataTemplate portraitDataTemplate;
            DataTemplate landscapeDataTemplate;
            public bool IsPortrait { get; set; } = true;

            public ListViewScadenDatatemplateSelector() {
                this.portraitDataTemplate = new DataTemplate( ( ) => new ScadenPortraitViewCell() );
                this.landscapeDataTemplate = new DataTemplate( ( ) => new ScadenLandscapeViewCell() );
            }

            protected override DataTemplate OnSelectTemplate( object item, BindableObject container ) {
                // The item is ignored; every row gets the same template for the current
                // orientation.
                return this.IsPortrait ? this.portraitDataTemplate : this.landscapeDataTemplate;
            }
        }

        void ListViewScadens_ItemSelected( object sender, SelectedItemChangedEventArgs e ) {
            // Setting SelectedItem to null below raises ItemSelected again with null, and this
            // check ends that second call.
            if( e.SelectedItem == null ) {
                return;
            }

            // Manually deselect item.
            listViewDeadlines.SelectedItem = null;
        }
    }
}
