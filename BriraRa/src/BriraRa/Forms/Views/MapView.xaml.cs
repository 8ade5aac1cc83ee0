/*
 * Shows a map together with a distance slider, info labels and a location status image, all driven
 * by the bindable MyPosition value. Slider changes, an "Enabled" change on a StackLayout, and
 * MyPosition changes each funnel into UpdateInfo, which rewrites the labels and the status icon.
 * Tapping the status image zooms the map to the user's position using the slider radius, and
 * MoveTo centers the map on an existing pin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapView : ContentView
    {
        List<MapType> mapTypeValues;
        public Xamarin.Forms.Maps.Map Map { get { return map; } }

        public MapView()
        {
            InitializeComponent();

            mapTypeValues = new List<MapType>();
            foreach (var item in Enum.GetValues(typeof(MapType)))
            {
                mapTypeValues.Add((MapType) item);
            }

            map.HasZoomEnabled = true;
            map.HasScrollEnabled = true;
            map.IsShowingUser = true;
            // Runs once so the labels and icon start in the correct state; MyPosition is still
            // null here, so the "not available" text and LocationOff icon are shown.
            UpdateInfo();
        }

        private void StackLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every other property name is ignored.
            if (e.PropertyName == "Enabled")
            {
                UpdateInfo();
            }
        }

        private void SliderDistance_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            UpdateInfo();
        }

        private void UpdateInfo()
        {
            if (MyPosition != null)
            {
                labelInfoDistance.FontAttributes = FontAttributes.None;
                // Only values strictly between 0 and 250 count as a radius; 0 or 250 and above
                // mean no filter. For example, 12.4 formats with ##0 as "12Km", while 250 gives
                // "Tutti i clienti".
                if (sliderDistance.Value > 0 && sliderDistance.Value < 250)
                {
                    labelInfoDistance.Text = $"Clienti nel raggio di {sliderDistance.Value:##0}Km";
                }
                else
                {
                    labelInfoDistance.Text = "Tutti i clienti";
                }
            }
            else
            {
                labelInfoDistance.Text = "Posizione non disponibile, abilitare la geolocalizzazione per filtrare i clienti in base alla distanza";
                labelInfoDistance.FontAttributes = FontAttributes.Bold;
            }
            // Two decimals joined by a hyphen, so 45.4642 and 9.19 become "45.46-9.19".
            labelInfoPosition.Text = MyPosition == null ? "n.d." : $"{MyPosition.Latitude:##0.00}-{MyPosition.Longitude:##0.00}";

            imageLocationStatus.IsEnabled = MyPosition != null;
            imageLocationStatus.Source = MyPosition != null ? "LocationOn.png" : "LocationOff.png";
        }

        public bool MoveTo(double latitude, double longitude)
        {
            // Uses exact double equality, so the coordinates must match a pin's position exactly;
            // otherwise the map stays put and false is returned.
            var pin = map.Pins.FirstOrDefault(s => s.Position.Latitude == latitude && s.Position.Longitude == longitude);
            if (pin != null)
                map.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromMeters(5000)));
            return pin != null;
        }


        public Location MyPosition
        {
            get => (Location)GetValue(MyPositionProperty);
            set => SetValue(MyPositionProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The property is created with a null propertyChanged callback, so this override is
            // what refreshes the UI when MyPosition changes.
            if (propertyName == MyPositionProperty.PropertyName)
            {
                UpdateInfo();
            }
        }

        private void ImageLocationStatusGesture_Tapped(object sender, EventArgs e)
        {
            if(MyPosition == null) return;
            
            var center = new Position(MyPosition.Latitude, MyPosition.Longitude);
            // Converts the slider's kilometres to metres: 10 gives a 10000 m radius, and 0 gives a
            // zero radius.
            var distanceRadius = new Distance(sliderDistance.Value * 1000);
            var zoomSpan = MapSpan.FromCenterAndRadius(center, distanceRadius);
            map.MoveToRegion(zoomSpan);

        }

        public static BindableProperty MyPositionProperty =
            BindableProperty.Create("MyPosition", typeof(Location), typeof(MapView), default(Location),propertyChanged: null);
    }
}
