/*
 * A document list view with an optional title bar, driven by three bindable properties.
 * OnPropertyChanged copies each change to the list, the label or the title row heights. Tapping a
 * header plays an add animation.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocStorView : ContentView
    {
        Grid gridTitle;
        Label labelTitle;
        ListView listViewDocs;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public DocStorView()
		{
			InitializeComponent();
            UpdateTitleGrid();
		}

        /// <summary>
        /// Changes are matched by property name; any other property reaches only the base handler.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ItemsSourceProperty.PropertyName)
                listViewDocs.ItemsSource = ItemsSource;


            if (propertyName == TitleProperty.PropertyName)
                labelTitle.Text = Title;

            if (propertyName == ShowTitleProperty.PropertyName)
                UpdateTitleGrid();

        }

        /// <summary>
        /// The first two rows get heights 23 and 2 when shown, or 0 to collapse the bar; the grid
        /// needs at least two row definitions.
        /// </summary>
        void UpdateTitleGrid()
        {
            if (ShowTitle)
            {
                gridTitle.RowDefinitions[0].Height = new GridLength(23);
                gridTitle.RowDefinitions[1].Height = new GridLength(2);
            }
            else
            {
                gridTitle.RowDefinitions[0].Height = new GridLength(0);
                gridTitle.RowDefinitions[1].Height = new GridLength(0);

            }
        }

        /// <summary>
        /// The casts and name lookups run outside the try, so an unexpected sender is not reported
        /// through the error handler.
        /// </summary>
        public async void tapGestureRecognizerHeader_Tapped(object sender, EventArgs e)
        {
            View imageAdd = (View)((AbsoluteLayout)sender).FindByName("imageAdd");
            View labelPlusOne = (View)((AbsoluteLayout)sender).FindByName("labelPlusOne");

            try
            {
                if (imageAdd.IsVisible)
                {
                    await ProductViewBase.AnimateProductAdd(labelPlusOne, imageAdd);
                }
            }
            catch (Exception ex)
            {
                // An async void handler has no caller to catch errors, so they are reported here.
                Application.Current.Messages.Error(ex, null);
            }
        }
    }
}
