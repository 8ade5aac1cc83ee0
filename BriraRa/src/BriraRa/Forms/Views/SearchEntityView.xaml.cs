using One.Forms.ViewModels;
using BriraRa.Forms.ViewCells;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchEntityView : ContentView
    {
		object initialSelectedItem;
		SearchListViewModel viewModel;
		
        public SearchEntityView()
        {
            InitializeComponent();
			//Setto il binding per la listView
			DataTemplate cellTemplate = new DataTemplate(() =>
			{
				SearchEntityViewCell viewCell = new SearchEntityViewCell();
				// The template runs once per realized cell, so each cell needs its own copy of the
				// view model's bindings; viewModel must be set by then.
				viewCell.SetBinding(SearchEntityViewCell.TextProperty, CreateNewBinding(viewModel.TextBinding));
				if (viewModel.DetailBinding != null)
				  viewCell.SetBinding(SearchEntityViewCell.DetailProperty, CreateNewBinding(viewModel.DetailBinding));
				viewCell.TextColor = Color.Black;
				viewCell.DetailColor = Color.DarkGray;
				return viewCell;
			});

			listViewResults.ItemTemplate = cellTemplate;

			//Gestito il cambio di selezione
			listViewResults.ItemSelected += ListViewResults_ItemSelected;

			//Intercetto il change del testo
			search.TextChanged += Search_TextChanged;

		}
		//Duplica il binding perchè non si puù riutilizzare lo stesso binding per più proprietà
		//https://forums.xamarin.com/discussion/19768/using-a-bindingbase-as-a-template-for-binding-multiple-properties-to-the-same-path
		BindingBase CreateNewBinding(BindingBase template)
		{
			// this makes me sad, but I can't find a better way to get yet another
			// binding based on this one
			if (template is Binding binding)
				return new Binding(binding.Path, binding.Mode, binding.Converter, binding.ConverterParameter, binding.StringFormat, binding.Source) { TargetNullValue = binding.TargetNullValue };

			if (template is MultiBinding mb)
			{
				var newBindings = new List<BindingBase>(mb.Bindings.Count);
				foreach (var b in mb.Bindings)
					newBindings.Add(CreateNewBinding(b));
				return new MultiBinding { Bindings = newBindings, Converter = mb.Converter, ConverterParameter = mb.ConverterParameter, FallbackValue = mb.FallbackValue, Mode = mb.Mode, StringFormat = mb.StringFormat, TargetNullValue = mb.TargetNullValue };
			}

			// Only Binding and MultiBinding can be copied; any other binding type fails here when
			// the first cell is built.
			throw new NotSupportedException($"Tipo binding non supportato {template.GetType()}: {template.ToString()}" );
		}

		/// <summary>
		/// Gestisce il cambio di selezione aggiornando l'oggetto relativo alla selezione
		/// </summary>
		private void ListViewResults_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Ignoring null skips the event raised on deselection, and ignoring the current
				// item avoids reassigning a selection the view model already holds.
				if (e.SelectedItem == null || e.SelectedItem == viewModel.SelectedItem)
					return;

				viewModel.SelectedItem = e.SelectedItem;
			}
			catch (Exception ex)
			{
				Application.Current.Messages.Error(ex);
			}
		}

		/// <summary>
		/// Handler is async void, so exceptions are caught here to reach the message service.
		/// </summary>
		async void Search_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// Empty text runs the parameterless search instead of searching for an empty
				// string.
				if (string.IsNullOrEmpty(e.NewTextValue))
					await viewModel.Search();
				else
					await viewModel.Search(search.Text);
			}
			catch (Exception ex)
			{
				Application.Current.Messages.Error(ex);
			}
		}

		/// <summary>
		/// Only a Results change syncs the box: the handler is detached first so writing
		/// LastSearchText into it starts no new search, and reattached in finally even if the write
		/// throws.
		/// </summary>
		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(viewModel.Results))
			{
				try
				{
					//Per ovviare al problema di loop nel eseguire l'evento di cambio risultato quando cambio il testo del searchview	
					search.TextChanged -= Search_TextChanged;
					// Compared case-insensitively with null read as empty, so text differing only
					// in case is left as typed and no write happens when both sides are blank.
					if (string.Compare(search.Text ??"", viewModel.LastSearchText ?? "", true) != 0 )
						search.Text = viewModel.LastSearchText;
				}
				finally
				{
					search.TextChanged += Search_TextChanged;
				}
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Unsubscribe from the old view model before switching, so a replaced context stops
			// driving this view.
			if (viewModel != null)
			{
				viewModel.PropertyChanged -= ViewModel_PropertyChanged;
			}
			viewModel = BindingContext as SearchListViewModel;
			if (viewModel == null)
				return;
			
			// Shows the view model's current selection on bind; the ItemSelected this raises is
			// ignored because the item already matches.
			listViewResults.SelectedItem = initialSelectedItem = viewModel.SelectedItem;

			viewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Passes focus on this view through to the search box.
			if (propertyName == nameof(IsFocused))
			{
				if (IsFocused)
					search.Focus();
			}
		}

		public void FocusSearchText()
		{
			search.Focus();
		}

	}
}
