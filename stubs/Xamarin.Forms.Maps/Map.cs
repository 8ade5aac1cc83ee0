// Stand-in for Xamarin.Forms.Maps' Map: a plain view that holds its pins, its settings and the region it was last
// moved to (VisibleRegion); no map is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty HasScrollEnabledProperty =
            BindableProperty.Create(nameof(HasScrollEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public bool HasScrollEnabled
        {
            get => (bool)GetValue(HasScrollEnabledProperty);
            set => SetValue(HasScrollEnabledProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once and accepts null; in Xamarin.Forms.Maps a null span throws
        /// ArgumentNullException and VisibleRegion changes only when the renderer reports the move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }

    public enum MapType
    {
        /// <summary>
        /// Called Road here; the library's first member is Street.
        /// </summary>
        Road,
        Satellite,
        Hybrid
    }
}
