/*
 * Defines the abstract base for rows in the customer list, which concrete item view models fill in
 * by overriding the data properties. It holds the new-document commands and picks the button image
 * by whether both commands are the same object. It also keeps the selection and background state
 * for bindings. OnPropertyChanged chains notifications so that TotEsp, the sum of TotIns and
 * TotScad, refreshes when either total or IsScadInfoVisible changes.
 */
using System;
using Xamarin.Forms;
using LorleTec.Foundations;
using System.ComponentModel;
using System.Windows.Input;

namespace BriraRa.Forms.ViewModels
{
	internal abstract class CustomerListItemViewModel : ObservableObject
	{
		private Color backgroundColor;
		private bool isSelected;
        private bool isScadInfoVisible;

		public CustomerListItemViewModel() : this (null, null)
		{
		}

        public CustomerListItemViewModel(ICommand newDocumentCommand, ICommand newDefaultDocumentCommand) : this (newDocumentCommand, newDefaultDocumentCommand, null)
		{
        }

        public CustomerListItemViewModel(ICommand newDocumentCommand, ICommand newDefaultDocumentCommand, string newDocumentImage)
        {
            this.NewDocumentCommand = newDocumentCommand;
            this.NewDefaultDocumentCommand = newDefaultDocumentCommand;

            // This is a reference comparison: when both commands are the same object, including
            // when both are null, the single NewDocument.png image is used. Otherwise the image is
            // NewDocumentAll.png.
            if (newDocumentCommand == newDefaultDocumentCommand)
				this.NewDocumentImage = "NewDocument.png";
            else
                this.NewDocumentImage = "NewDocumentAll.png";
        }

		#region Commands

        public ICommand NewDocumentCommand { get; private set; }

        public ICommand NewDefaultDocumentCommand { get; private set; }

        public string NewDocumentImage { get; private set; }

        #endregion

        #region Properties

        public abstract object ItemSource { get; }

		public abstract string SortKey { get; }

		public abstract string Des { get; }

		public abstract string IndirizzoCompleto { get; }

		public abstract double Lat { get; }

		public abstract double Long { get; }

		public abstract Color Color { get; }

		public abstract bool IsMobile { get; }

		public abstract string Details { get; }

		public abstract string Icon { get; }

		public virtual bool IconIsVisible
		{
			get => !String.IsNullOrEmpty(Icon);
		}

		public abstract decimal TotIns { get; }

		public abstract decimal TotScad { get; }

		public virtual bool SuspendedDocIconVisible { get; }

		public virtual decimal TotEsp
		{
			get => TotIns + TotScad;
		}

        public virtual bool IsScadInfoVisible
        {
            get => isScadInfoVisible;

            set => SetAndNotifyIfChanged(ref isScadInfoVisible, value);
        }

        public virtual string ParIvaInfo
        {
            get;
        }

        #endregion


        #region Binding properties

        public Color BackgroundColor
		{
			// While the row is selected, the SelectionBackgroundColor app resource overrides the
			// stored color, and the stored value shows again once selection clears.
			get => isSelected ? (Color)App.Current.Resources["SelectionBackgroundColor"] : backgroundColor;
			set => SetAndNotifyIfChanged(ref backgroundColor, value);
		}

		public bool IsSelected
		{
			get => isSelected;
			set
			{
				// BackgroundColor depends on isSelected, so it is re-announced whenever the
				// selection actually changes.
				if (SetAndNotifyIfChanged(ref isSelected, value))
					NotifyPropertyChanged(() => BackgroundColor);
			}
		}

		#endregion

		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			switch (e.PropertyName)
			{
				case nameof(TotIns):
				case nameof(TotScad):
					NotifyPropertyChanged(() => TotEsp);
					break;

                // Toggling visibility changes what the totals return in subclasses, so all three
                // totals are re-announced.
                case nameof(IsScadInfoVisible):
                    NotifyPropertyChanged(() => TotEsp);
                    NotifyPropertyChanged(() => TotIns);
                    NotifyPropertyChanged(() => TotScad);
                    break;
			}
		}
	}
}
