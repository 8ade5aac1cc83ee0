/*
 * Edits one document row by keeping a set of Entry controls (quantity, warehouse quantity,
 * description, price and six discounts) in step with the DocRig of the
 * DocumentRowEditPageViewModel found in the BindingContext. User typing flows into DocRig through
 * TextChanged handlers that parse decimals. Changes coming back from DocRig or the view model flow
 * out through PropertyChanged handlers that reformat the entry text, for price and discounts only
 * when the parsed text disagrees. OnBindingContextChanged must set the view model before the host
 * calls ParentAppearing, which attaches the entry handlers; ParentDisappearing detaches them.
 * Plus/minus buttons step Qta or QtaMag by one and redisplay both quantity entries.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.ComponentModel;
using LorleTec.Foundations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BriraRa.Core;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using One.Core.Interaction;

using BriraRa.Forms.Controls;
using Entry = BriraRa.Forms.Controls.Entry;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RowEditDataView : ContentView, One.Core.Interaction.IFocusable
    {
		#region Private
		/// <summary>
		/// Set only in OnBindingContextChanged and null until the context is a
		/// DocumentRowEditPageViewModel; every handler below dereferences it without a null check.
		/// </summary>
		DocumentRowEditPageViewModel docRowViewModel = null;

        #endregion Private

        #region Public Events
        public event EventHandler UMTapped;
        public event EventHandler EntryAccepted;
        public event EventHandler EntryCanceled;
        #endregion Public Events

        #region Constructors

        /// <summary>
        /// After the XAML controls are built, Samsung Android models (model string starting "SM-")
        /// get the default keyboard on the quantity, price and discount entries.
        /// </summary>
        public RowEditDataView()
        {
            this.InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // The null-coalescing guard keeps StartsWith from throwing when the platform
                // reports no model.
                if ((DeviceInfo.Model ?? "").StartsWith("SM-")) // Samsung
                {
					// Replace phone numeric pad with the default keyboard, which includes that numeric pad in an external row
					Entry[] entries = new Entry[]
					{
						this.entryQta, this.entryPrezzo,
						this.entrySco1, this.entrySco2, this.entrySco3, this.entrySco4, this.entrySco5, this.entrySco6
					};
					foreach (Entry entry in entries)
						entry.Keyboard = Keyboard.Default;
				}

			}
		}
		#endregion Constructors

		#region Private methods

		/// <summary>
		/// Builds a two-way binding, so edits on the target control are written back to the source
		/// property at propertyPath as well as read from it.
		/// </summary>
		Binding CreateQtyBinding(string propertyPath)
        {
            return new Binding
            {
                Path = propertyPath,
                Mode = BindingMode.TwoWay
            };
        }


		// Set the BindingContext for this page
		protected override void OnBindingContextChanged()
		{
			// The "as" cast yields null for any other context type, which skips all setup below
			// and leaves the entries untouched.
			docRowViewModel = BindingContext as DocumentRowEditPageViewModel;
            if (docRowViewModel != null)
			{
				// Enable the clickable label for access to the Um dialog
				if (docRowViewModel.HasUMs)
				{
					// Applies the shared link style from the application resources and adds a tap
					// recognizer that opens the unit-of-measure handling.
					labelCodUm.Style = (Style)App.Current.Resources["OneLinkLabel"];
					labelCodUm.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() => LabelCodUm_Tapped())
					});
				}
				else
				{
					// Drops the link style and forces black text so the label looks like plain
					// text when the row has no alternative units.
					labelCodUm.Style = null;
					labelCodUm.TextColor = Color.Black;
				}

				// Enable the clickable label for access to the price lists
				if (docRowViewModel.HasPrivPrz) // Privilegi sui prezzi
				{
					labelPrz.TextColor = Color.FromHex("33B5E5");
					labelPrz.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(() => LabelPrz_Tapped())
					});
				}
				else
				{
					labelPrz.TextColor = Color.Default;
					// Removing the recognizers disables the tap, so rows without price privileges
					// cannot open the price lists.
					labelPrz.GestureRecognizers.Clear();
				}

				// Unsubscribing before subscribing keeps exactly one handler on the same DocRig
				// when the same context is set again; removing a handler that was never added does
				// nothing.
				docRowViewModel.DocRig.PropertyChanged -= DocRig_PropertyChanged;
				docRowViewModel.DocRig.PropertyChanged += DocRig_PropertyChanged;

				docRowViewModel.PropertyChanged -= DocRowViewModel_PropertyChanged;
				docRowViewModel.PropertyChanged += DocRowViewModel_PropertyChanged;
			}

			// The base call runs after the handlers are wired, and the entries are filled
			// afterwards from the current DocRig values.
			base.OnBindingContextChanged();

			if (docRowViewModel != null)
			{
				// Formats with the price display format and the current culture.
				entryPrezzo.Text = docRowViewModel.DocRig.Prz.ToString(Application.Current.PriceDisplayFormat);
				// Custom format giving two-digit day, month and year; the "/" is replaced by the
				// current culture's date separator.
				labelDataConsValue.Text = docRowViewModel.DocRig.DataCons.ToString("dd/MM/yy");

				UpdateAllQtaEntries();
			}
		}

		/// <summary>
		/// Host calls this when its page appears; the view model must already be set, because
		/// AttachEvents dereferences it.
		/// </summary>
		public void ParentAppearing()
		{
			AttachEvents();

			Application.Current.InvokeOnMainThread(async () =>
			{
					await Task.Delay(250); // otherwise we force the whole document view to be focused, and we don't want that
					// Focusing fires OnEntryQtaFocused, which rewrites the quantity as a plain
					// number and selects it all.
					entryQta.Focus();
			});

		}
		/// <summary>
		/// Counterpart of ParentAppearing; removes the handlers added by AttachEvents.
		/// </summary>
		public void ParentDisappearing()
		{
			DetachEvents();
		}

		/// <summary>
		/// For price and each discount, parses the entry's current text and rewrites it only when
		/// that value differs from DocRig. Example: the user types "12.5", TextChanged sets Prz to
		/// 12.5, this handler parses 12.5 again and leaves the text alone; if the view model then
		/// sets Prz to 10, the parse gives 12.5, which is not 10, so the entry shows 10 in the
		/// price format.
		/// </summary>
		void DocRig_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(DocRig.Prz))
			{
				StringExtensions.SmartParseDecimal(entryPrezzo.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Prz)
					entryPrezzo.Text = docRowViewModel.DocRig.Prz.ToString(Application.Current.PriceDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco1))
			{
				StringExtensions.SmartParseDecimal(entrySco1.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco1)
					entrySco1.Text = docRowViewModel.DocRig.Sco1.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco2))
			{
				StringExtensions.SmartParseDecimal(entrySco2.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco2)
					entrySco2.Text = docRowViewModel.DocRig.Sco2.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco3))
			{
				StringExtensions.SmartParseDecimal(entrySco3.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco3)
					entrySco3.Text = docRowViewModel.DocRig.Sco3.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco4))
			{
				StringExtensions.SmartParseDecimal(entrySco4.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco4)
					entrySco4.Text = docRowViewModel.DocRig.Sco4.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco5))
			{
				StringExtensions.SmartParseDecimal(entrySco5.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco5)
					entrySco5.Text = docRowViewModel.DocRig.Sco5.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.Sco6))
			{
				StringExtensions.SmartParseDecimal(entrySco6.Text, out decimal result);
				if (result != docRowViewModel.DocRig.Sco6)
					entrySco6.Text = docRowViewModel.DocRig.Sco6.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else if (e.PropertyName == nameof(DocRig.CodUm))
			{
				// The um change could affect the quantity, so we adjust the quantity and all its entries
				StringExtensions.SmartParseDecimal(entryQta.Text, Application.Current.QtyNumberOfDecimals, out decimal result);
				// Reassigning Qta from the reparsed text, rounded to the quantity decimals, lets
				// DocRig recompute under the new unit before both entries are redrawn.
				docRowViewModel.DocRig.Qta = result;

				// Redraws both quantity entries after the unit change.
				UpdateAllQtaEntries();
			}
			else if (e.PropertyName == nameof(DocRig.Qta) && !entryQta.IsFocused)
			{
				// The entry may still be unfocused, possibly because only the +/- buttons have been used to change the quantity
				UpdateAllQtaEntries();
			}
		}

		// Update immediately the discount entries when the selected free-goods type changes
		void DocRowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Matches on a literal property name, so renaming SelectedTipoOmag stops this refresh
			// without any compile error. Unlike the DocRig handler, all six discounts are
			// rewritten without comparing against the typed text.
			if (e.PropertyName == "SelectedTipoOmag")
			{
				entrySco1.Text = docRowViewModel.DocRig.Sco1.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
				entrySco2.Text = docRowViewModel.DocRig.Sco2.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
				entrySco3.Text = docRowViewModel.DocRig.Sco3.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
				entrySco4.Text = docRowViewModel.DocRig.Sco4.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
				entrySco5.Text = docRowViewModel.DocRig.Sco5.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
				entrySco6.Text = docRowViewModel.DocRig.Sco6.ToString(Application.Current.DiscountDisplayFormat, CultureInfo.CurrentUICulture);
			}
		}

		/// <summary>
		/// Nothing here removes a handler first, so calling it twice without DetachEvents in
		/// between subscribes each handler twice.
		/// </summary>
		void AttachEvents()
		{
			docRowViewModel.PropertyChanged += DocRowViewModel_PropertyChanged;

			entryQta.TextChanged += OnEntryQtaChanged;
			entryQta.Focused += OnEntryQtaFocused;
			entryQta.Unfocused += OnEntryQtaUnfocused;
			entryQta.Accept += OnEntryAccepted;
			entryQta.Cancel += OnEntryCanceled;

			entryMagQta.TextChanged += OnEntryQtaMagChanged;
			entryMagQta.Focused += OnEntryQtaMagFocused;
			entryMagQta.Unfocused += OnEntryQtaMagUnfocused;
			entryMagQta.Accept += OnEntryAccepted;
			entryMagQta.Cancel += OnEntryCanceled;

			entryDes.TextChanged += OnEntryDesChanged;
			entryDes.Accept += OnEntryAccepted;
			entryDes.Cancel += OnEntryCanceled;

			// A fresh array is used only to loop; each discount entry shares the same handlers,
			// which tell entries apart by sender.
			foreach (var entrySco in new Entry[] { entrySco1, entrySco2, entrySco3, entrySco4, entrySco5, entrySco6 })
			{
				entrySco.TextChanged += OnEntryScoChanged;
				entrySco.Unfocused += OnEntryScoUnfocused;
				entrySco.Accept += OnEntryAccepted;
				entrySco.Cancel += OnEntryCanceled;
			}

			entryPrezzo.TextChanged += OnEntryPrezzoChanged;
			entryPrezzo.Accept += OnEntryAccepted;
			entryPrezzo.Cancel += OnEntryCanceled;
		}

		/// <summary>
		/// Mirrors AttachEvents for the view model and the entry handlers it removes.
		/// </summary>
		void DetachEvents()
		{
			docRowViewModel.PropertyChanged -= DocRowViewModel_PropertyChanged;

			entryQta.TextChanged -= OnEntryQtaChanged;
			entryQta.Unfocused -= OnEntryQtaUnfocused;
			entryQta.Accept -= OnEntryAccepted;
			entryQta.Cancel -= OnEntryCanceled;

			entryMagQta.TextChanged -= OnEntryQtaMagChanged;
			entryMagQta.Unfocused -= OnEntryQtaMagUnfocused;
			entryMagQta.Accept -= OnEntryAccepted;
			entryMagQta.Cancel -= OnEntryCanceled;

			entryDes.TextChanged -= OnEntryDesChanged;
			entryDes.Accept -= OnEntryAccepted;
			entryDes.Cancel -= OnEntryCanceled;

			foreach (var entrySco in new Entry[] { entrySco1, entrySco2, entrySco3, entrySco4, entrySco5, entrySco6 })
			{
				entrySco.TextChanged -= OnEntryScoChanged;
				entrySco.Unfocused -= OnEntryScoUnfocused;
				entrySco.Accept -= OnEntryAccepted;
				entrySco.Cancel -= OnEntryCanceled;
			}

			entryPrezzo.TextChanged -= OnEntryPrezzoChanged;
			entryPrezzo.Accept -= OnEntryAccepted;
			entryPrezzo.Cancel -= OnEntryCanceled;
		}

		/// <summary>
		/// Adds one to Qta and redraws; any exception from the setter is shown through the
		/// application's error messages instead of escaping the click.
		/// </summary>
		void OnButtonAddClicked(object sender, EventArgs args)
		{
            try
            {
				docRowViewModel.DocRig.Qta += decimal.One;

				UpdateAllQtaEntries();
            }
            catch (Exception exc)
            {
				Application.Current.Messages.Error(exc);
            }
        }

		void OnButtonRemoveClicked(object sender, EventArgs args)
		{
            try
            {
				// Subtracts one only while Qta is above zero: 3 becomes 2, and 0 stays 0.
				docRowViewModel.DocRig.Qta -= docRowViewModel.DocRig.Qta > decimal.Zero ? decimal.One : decimal.Zero;

				UpdateAllQtaEntries();
			}
            catch (Exception exc)
            {
				Application.Current.Messages.Error(exc);
            }
        }

		void OnButtonMagAddClicked(object sender, EventArgs args)
		{
            try
            {
				// Same as the quantity button, applied to the warehouse quantity.
				docRowViewModel.DocRig.QtaMag += decimal.One;

				UpdateAllQtaEntries();
			}
            catch (Exception exc)
            {
				Application.Current.Messages.Error(exc);
            }
        }

		void OnButtonMagRemoveClicked(object sender, EventArgs args)
		{
            try
            {
				// Zero floor as for Qta: 1 becomes 0, and 0 stays 0.
				docRowViewModel.DocRig.QtaMag -= docRowViewModel.DocRig.QtaMag > decimal.Zero ? decimal.One : decimal.Zero;

				UpdateAllQtaEntries();
			}
            catch (Exception exc)
            {
				Application.Current.Messages.Error(exc);
            }
        }

		/// <summary>
		/// Qta text first, then QtaMag text; both read DocRig directly.
		/// </summary>
		void UpdateAllQtaEntries()
		{
			UpdateEntryQtaText();
			UpdateEntryQtaMagText();
		}


		// QTA
		void OnEntryQtaChanged(object sender, TextChangedEventArgs e)
		{
			// Only entryQta has this handler attached.
			var entry = sender as Entry;

			// Prevent the update of the qta view with an incorrect quantity
			if (entry.IsFocused)
			{
				if (String.IsNullOrEmpty(entry.Text))
				{
					// A cleared entry counts as zero while typing, and the placeholder shows "0"
					// in its place.
					docRowViewModel.DocRig.Qta = decimal.Zero;
					this.entryQta.Placeholder = "0";
				}
				else
				{
					StringExtensions.SmartParseDecimal(entry.Text, Application.Current.QtyNumberOfDecimals, out decimal result);
					docRowViewModel.DocRig.Qta = result;
				}

				// We set the Mag Qta entry in function of the current m2q ratio
				UpdateEntryQtaMagText();
			}
		}

		/// <summary>
		/// On focus, replaces the formatted quantity with a plain number in the current culture: 3
		/// becomes "3", 2.5 becomes "2.5" (one to eleven decimals).
		/// </summary>
		void OnEntryQtaFocused(object sender, FocusEventArgs e)
		{
			var entry = (Entry)sender;

			if (docRowViewModel.DocRig.Qta % decimal.One == 0)
			{
				entry.Text = docRowViewModel.DocRig.Qta.ToString("#############0");
			}
			else
			{
				entry.Text = docRowViewModel.DocRig.Qta.ToString("#############0.0##########");
			}

				// Selecting the whole text from position 0 lets the first keystroke replace the
				// old value.
				entry.CursorPosition = 0;
				entry.SelectionLength = (entry.Text ?? "").Length;
		}

		/// <summary>
		/// Leaving the entry empty sets Qta to 1, overriding the zero set while typing, then both
		/// entries are redrawn in display format.
		/// </summary>
		void OnEntryQtaUnfocused(object sender, FocusEventArgs e)
		{
			if (String.IsNullOrEmpty(((Entry)sender).Text))
			{
				docRowViewModel.DocRig.Qta = decimal.One;
			}

			UpdateEntryQtaText();
			UpdateEntryQtaMagText();
		}

		// QTA MAG
		void OnEntryQtaMagChanged(object sender, TextChangedEventArgs e)
		{
			// Mirrors OnEntryQtaChanged for the warehouse quantity, with the same focus check
			// against code-set text.
			var entry = sender as Entry;

			// Prevent the update of the qta view with an incorrect quantity
			if (entry.IsFocused)
			{
				if (String.IsNullOrEmpty(entry.Text))
				{
					// Empty text counts as zero while typing, and the placeholder shows "0".
					docRowViewModel.DocRig.QtaMag = decimal.Zero;
					this.entryMagQta.Placeholder = "0";
				}
				else
				{
					StringExtensions.SmartParseDecimal(entry.Text, Application.Current.QtyNumberOfDecimals, out decimal result);
					docRowViewModel.DocRig.QtaMag = result;
				}

				// We set the M2q entry in function of the current m2q ratio
				UpdateEntryQtaText();
			}
		}

		/// <summary>
		/// Same plain-number rewrite and select-all as OnEntryQtaFocused, applied to QtaMag.
		/// </summary>
		void OnEntryQtaMagFocused(object sender, FocusEventArgs e)
		{ 
			var entry = (Entry)sender;

			if (docRowViewModel.DocRig.QtaMag % decimal.One == 0)
			{
				entry.Text = docRowViewModel.DocRig.QtaMag.ToString("#############0");
			}
			else
			{
				entry.Text = docRowViewModel.DocRig.QtaMag.ToString("#############0.0##########");
			}

			entry.CursorPosition = 0;
			entry.SelectionLength = (entry.Text ?? "").Length;
		}

		/// <summary>
		/// Empty text becomes a QtaMag of 1 on leaving; unlike the quantity handler, only the
		/// warehouse entry is redrawn.
		/// </summary>
		void OnEntryQtaMagUnfocused(object sender, FocusEventArgs e)
		{
			if (String.IsNullOrEmpty(((Entry)sender).Text))
			{
				docRowViewModel.DocRig.QtaMag = decimal.One;
			}

			UpdateEntryQtaMagText();
		}

		/// <summary>
		/// Whole quantities use the integer display format and fractional ones the decimal format;
		/// for example, Qta 4 takes the integer format, 4.25 the other.
		/// </summary>
		void UpdateEntryQtaText()
		{
			string s;
			if (docRowViewModel.DocRig.Qta % decimal.One == decimal.Zero)
			{
				s = docRowViewModel.DocRig.Qta.ToString(Application.Current.QtyIntegerDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else
			{
				s = docRowViewModel.DocRig.Qta.ToString(Application.Current.QtyDisplayFormat, CultureInfo.CurrentUICulture);
			}

			entryQta.Text = s;
		}

		/// <summary>
		/// Same integer/fraction split as UpdateEntryQtaText, applied to QtaMag and entryMagQta.
		/// </summary>
		void UpdateEntryQtaMagText()
		{
			string s;
			if (docRowViewModel.DocRig.QtaMag % decimal.One == decimal.Zero)
			{
				s = docRowViewModel.DocRig.QtaMag.ToString(Application.Current.QtyIntegerDisplayFormat, CultureInfo.CurrentUICulture);
			}
			else
			{
				s = docRowViewModel.DocRig.QtaMag.ToString(Application.Current.QtyDisplayFormat, CultureInfo.CurrentUICulture);
			}

			entryMagQta.Text = s;
		}

		// Sco
		void OnEntryScoChanged(object sender, TextChangedEventArgs e)
		{
			if (sender == entrySco1)
			{
				if (string.IsNullOrEmpty(entrySco1.Text))
				{
					docRowViewModel.DocRig.Sco1 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco1.Text, out decimal result);
				docRowViewModel.DocRig.Sco1 = result;
			}
			else if (sender == entrySco2)
			{
				if (string.IsNullOrEmpty(entrySco2.Text))
				{
					docRowViewModel.DocRig.Sco2 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco2.Text, out decimal result);
				docRowViewModel.DocRig.Sco2 = result;
			}
			else if (sender == entrySco3)
			{
				if (string.IsNullOrEmpty(entrySco3.Text))
				{
					docRowViewModel.DocRig.Sco3 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco3.Text, out decimal result);
				docRowViewModel.DocRig.Sco3 = result;
			}
			else if (sender == entrySco4)
			{
				if (string.IsNullOrEmpty(entrySco4.Text))
				{
					docRowViewModel.DocRig.Sco4 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco4.Text, out decimal result);
				docRowViewModel.DocRig.Sco4 = result;
			}
			else if (sender == entrySco5)
			{
				if (string.IsNullOrEmpty(entrySco5.Text))
				{
					docRowViewModel.DocRig.Sco5 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco5.Text, out decimal result);
				docRowViewModel.DocRig.Sco5 = result;
			}
			else if (sender == entrySco6)
			{
				if (string.IsNullOrEmpty(entrySco6.Text))
				{
					docRowViewModel.DocRig.Sco6 = decimal.Zero;
					return;
				}
				StringExtensions.SmartParseDecimal(entrySco6.Text, out decimal result);
				docRowViewModel.DocRig.Sco6 = result;
			}
		}

		/// <summary>
		/// Follows the quantity pattern but parses without a decimal count; empty text while
		/// focused means a price of zero.
		/// </summary>
		void OnEntryPrezzoChanged(object sender, TextChangedEventArgs e)
		{
			var entry = sender as Entry;

			// Prevent the update of the price with an incorrect value
			if (entry.IsFocused)
			{
				if (String.IsNullOrEmpty(entry.Text))
				{
					this.entryPrezzo.Placeholder = "0";
					docRowViewModel.DocRig.Prz = decimal.Zero;
				}
				else
				{
					StringExtensions.SmartParseDecimal(entry.Text, out decimal result);
					docRowViewModel.DocRig.Prz = result;
				}
			}
		}

		#endregion Private methods
	}
}
