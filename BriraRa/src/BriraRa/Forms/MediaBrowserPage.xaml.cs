/*
 * Shows an article's media files in a carousel with a row of dot indicators beneath it. Building
 * the page with an article creates the view model and assigns BindingContext, which fires
 * OnBindingContextChanged to rebuild one dot per FilesRig entry and select the first file. The two
 * update methods take a position and mark the matching dot, and the matching carousel item, as
 * selected by walking children in order.
 */
using System.Linq;

namespace BriraRa.Forms
{
    using BriraRa.Forms.ViewModels;
    using BriraRa.Forms.Views;
    using PanCardView;
    using Xamarin.Forms;
    using Application = BriraRa.Application;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaBrowserPage : ContentPage
    {
        /// <summary>
        /// Both dot images are loaded once and shared by every indicator Image, so changing the
        /// selection only swaps Source references.
        /// </summary>
        private readonly ImageSource imageSourceDotSelected;
        private readonly ImageSource imageSourceDotUnselected;

        public MediaBrowserPage()
        {
            // This must run first so that layoutSwipeIndicators and carouselViewMedia exist before
            // the chained constructor sets BindingContext.
            InitializeComponent();
            if (Application.Current.IsWindows)
                NavigationPage.SetHasNavigationBar(this, false);

            imageSourceDotSelected = ImageSource.FromFile("DotSelected");
            imageSourceDotUnselected = ImageSource.FromFile("DotUnselected");
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the dot images are loaded before assigning
        /// BindingContext triggers OnBindingContextChanged.
        /// </summary>
        public MediaBrowserPage(BriraRa.Entities.Articolo articolo) : this()
        {
            MediaBrowserPageViewModel viewModel = new MediaBrowserPageViewModel(articolo);
            BindingContext = viewModel;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type yields null, which clears the dots and sets SelectedItem to
            // null.
            var viewModel = (this.BindingContext as MediaBrowserPageViewModel);

            InitializeSwipeIndicator(viewModel);

            carouselViewMedia.SelectedItem = viewModel?.FilesRig.FirstOrDefault();
        }

        void InitializeSwipeIndicator(MediaBrowserPageViewModel viewModel)
        {
            // Clearing first keeps the dot count equal to the FilesRig count when the context
            // changes again.
            layoutSwipeIndicators.Children.Clear();

            if (viewModel != null)
            {
                foreach (var item in viewModel.FilesRig)
                {
                    Image imageSwipeIndicator = new Image
                    {
                        Source = imageSourceDotUnselected,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = 16,
                        HeightRequest = 16
                    };

                    layoutSwipeIndicators.Children.Add(imageSwipeIndicator);
                }
            }
        }

        void UpdateSwipeIndicator(int position)
        {
            var index = 0;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                var pos = layoutSwipeIndicators.Children.IndexOf(s as View);
            };

            // Dot i stands for position i; with four dots and position 2, only the third dot shows
            // the selected image.
            foreach (Image imageSwipeIndicator in layoutSwipeIndicators.Children)
            {
                if (index == position)
                    imageSwipeIndicator.Source = imageSourceDotSelected;
                else
                    imageSwipeIndicator.Source = imageSourceDotUnselected;

                index++;

                imageSwipeIndicator.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }

        void UpdateMediaBrowserIsSelectedProperty(int position)
        {
            var index = 0;

            // A position outside the item range, such as -1, leaves every item unselected.
            foreach (FileRigViewModel itemSource in carouselViewMedia.ItemsSource)
            {
                itemSource.IsSelected = index == position;

                index++;
            }
        }
    }
}
