/*
 * Shows one media item's image and lets the user zoom, pan, open or reset it. The constructor
 * attaches pinch, two-finger pan, single-tap and double-tap recognizers to imageMedia. The pinch
 * handler and ResetImageTransformations share the scale state in pinchStatus.
 * OnBindingContextChanged keeps a PropertyChanged subscription on the current FileRigViewModel, so
 * when the model reports IsSelected as false the image's zoom and pan are cleared.
 */
using XamForms.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BriraRa.Forms.ViewModels;

namespace BriraRa.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaBrowserView : ContentView
    {
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				// Only a real change acts, and only deselection resets the image; selecting leaves
				// any zoom and pan in place.
				if (isSelected != value)
				{
					isSelected = value;
					if (!isSelected)
					{
						ResetImageTransformations();
					}
				}
			}
		}

		/// <summary>
		/// Scale values for the pinch handler; Offset keeps the ScaleOrigin from when the pinch
		/// started.
		/// </summary>
		class PinchStatus
		{
			public double InitialScale { get; internal set; }
			public double CurrentScale { get; internal set; }

			public Point Offset { get; internal set; }
			
		}

		private bool isSelected;

		PinchStatus pinchStatus = new PinchStatus();

		Point panGestureStart;

		private FileRigViewModel boundModel;

        public MediaBrowserView ()
		{
			InitializeComponent();
			
			var pinchGesture = new PinchGestureRecognizer();

			pinchGesture.PinchUpdated += (s, e) =>
			{
				if (e.Status == GestureStatus.Started)
				{
					// Store the current scale factor applied to the wrapped content
					pinchStatus.InitialScale = imageMedia.Scale;

					pinchStatus.Offset = e.ScaleOrigin;
				}
				else if (e.Status == GestureStatus.Canceled)
				{
					ResetImageTransformations();
				}
				else if (e.Status == GestureStatus.Running)
				{
					var current = pinchStatus.CurrentScale;
					var initial = pinchStatus.InitialScale;
					var offsetX = pinchStatus.Offset.X;
					var offsetY = pinchStatus.Offset.Y;

					// CurrentScale grows by each update's relative scale, weighted by the scale at
					// pinch start; with initial 1, updates of 1.1 then 1.1 give 1.1 then 1.2.
					current += (e.Scale - 1) * initial;
					// The image can be enlarged but never shrunk below its original size.
					current = System.Math.Max(1, current);

					var scaleOriginX = (this.Content.X + offsetX) / this.Width;
					var scaleOriginY = (this.Content.Y + offsetY) / this.Height;

					var xDelta = (e.ScaleOrigin.X - scaleOriginX) * (this.Width / (this.Content.Width * initial));
					var yDelta = (e.ScaleOrigin.Y - scaleOriginY) * (this.Height / (this.Content.Height * initial));

					var calcualtedWidth = Content.Width * current;
					var calculatedHeight = Content.Height * current;

					this.imageMedia.Scale = current;
					pinchStatus.CurrentScale = current;
				}
				else if (e.Status == GestureStatus.Completed)
				{
					// Store the final scale factor for continued panning/zooming
					pinchStatus.InitialScale = this.imageMedia.Scale;
				}
			};

			this.imageMedia.GestureRecognizers.Add(pinchGesture);

			// Two touch points are required, so a one-finger drag does not move the image.
			var panGesture = new PanGestureRecognizer { TouchPoints = 2 };
			panGesture.PanUpdated += (sender, e) =>
			{
				try
				{
					// Panning only applies while zoomed in; at scale 1 the image stays where it
					// is.
					if (this.imageMedia.Scale > 1)
					{
						switch (e.StatusType)
						{
							case GestureStatus.Started:
								panGestureStart = new Point(this.imageMedia.TranslationX, this.imageMedia.TranslationY);
								break;

							case GestureStatus.Running:
								// TotalX is measured from the gesture start and scaled by the
								// zoom, so at scale 2 a 10-unit drag moves the image 20 units from
								// its starting translation.
								this.imageMedia.TranslationX = this.panGestureStart.X + (e.TotalX * this.imageMedia.Scale);

								this.imageMedia.TranslationY = this.panGestureStart.Y + (e.TotalY * this.imageMedia.Scale);
								break;
							case GestureStatus.Canceled:
								//Reset image to original position when gesture is canceled
								this.imageMedia.TranslationX = 0;
								this.imageMedia.TranslationY = 0;
								break;
						}
					}
				}
				catch (System.Exception ex)
				{
					// Exceptions are passed to the app's message service instead of leaving the
					// event handler.
					App.Current.Messages.Error(ex);
				}
			};

			this.imageMedia.GestureRecognizers.Add(panGesture);

			// add tag recolgnizer for imageMedia

			var tab = new TapGestureRecognizer();
			tab.Tapped += async (s, e) =>
			{
				try
				{
					var selectedFile = this.BindingContext as FileRigViewModel;

					if (selectedFile != null)
					{
						// The file's Url is resolved against the current profile's catalog path;
						// if no file exists there, the tap does nothing.
						var path = System.IO.Path.Combine(BriraRa.Application.Current.CurrentProfile.CatalogPath, selectedFile.FileRig.Url);

						if(System.IO.File.Exists(path))
						{
							await Launcher.OpenAsync(new OpenFileRequest
							{
								File = new ReadOnlyFile(path)
							});
						}
					}
				}
				catch (System.Exception ex)
				{
					App.Current.Messages.Error(ex);
				}
            };

			this.imageMedia.GestureRecognizers.Add(tab);

			var tapGestureRecognizerForImage = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 2
			};

			tapGestureRecognizerForImage.Tapped += (s, e) =>
			{

				ResetImageTransformations();
			};

			this.imageMedia.GestureRecognizers.Add(tapGestureRecognizerForImage);
		}

		/// <summary>
		/// Clears the view and pinchStatus together, so the next pinch starts again from scale 1.
		/// </summary>
		private void ResetImageTransformations()
		{
			this.imageMedia.TranslationX = 0;
			this.imageMedia.TranslationY = 0;
			this.imageMedia.Scale = 1;
			pinchStatus.CurrentScale = 1;
			pinchStatus.InitialScale = 1;
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Detach from the previous model so its changes no longer drive this view.
            if (boundModel != null)
            {
				boundModel.PropertyChanged -= Model_PropertyChanged;
				boundModel = null;
            }

            // Thêm tín hiệu để cập nhật khi binding context thay đổi
            if (this.BindingContext is FileRigViewModel model)
            {
				model.PropertyChanged += Model_PropertyChanged;
				boundModel = model;
            }			
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matches the model's property by this view's property name, which works because both
            // are named IsSelected.
            if(e.PropertyName == nameof(IsSelected))
            {
                IsSelected = (sender as FileRigViewModel).IsSelected;
            }

        }
    }
}
