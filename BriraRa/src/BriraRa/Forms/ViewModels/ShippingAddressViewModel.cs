/*
 * Wraps one AnagDest for showing and editing its map position. Position is a text form of Lat/Long
 * built by NavigationService.GetPosition, and updates flow both ways. A Lat or Long change on
 * AnagDest rewrites Position, and a new Position is parsed back with GetLocation and copied onto
 * AnagDest. SetCurrentPositionCommand reads the GPS, asking first when a position is already set,
 * and saves the coordinates through the repository for an existing record.
 * LaunchMapNavigationCommand opens the map at the current position.
 */
using BriraRa.Entities;
using One.Forms.Services;
using BriraRa.Repositories;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using One.Forms.Commands;
using One.ViewModels;
using One.Core;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels;

public class ShippingAddressViewModel : ViewModel
{
    private AnagDest anagDest;
    private INavigation navigation;

    public ShippingAddressViewModel(INavigation navigation, AnagDest anagDest) : base()
    {
        this.navigation = navigation;
        AnagDest = anagDest;
        // The handler is attached through a plain member access, so anagDest must not be null
        // here.
        AnagDest.PropertyChanged += AnagDest_PropertyChanged;
        Position = NavigationService.GetPosition(anagDest?.Lat, anagDest?.Long);
        LaunchMapNavigationCommand = new Command(async () => 
        {
            try {
                await NavigationService.DisplayMapLocation(position, Description);
            }
            catch (System.Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        });
        SetCurrentPositionCommand = new Command(async () => 
        { 
            try
            {
                // When a position is already shown, the GPS read runs only after the user accepts
                // the overwrite query.
                if (!string.IsNullOrEmpty(Position)) {
                    Services.Messages.Query(this, new QueryMessage
                    {
                        Message = "Sovrascrivere la posizione corrente con i dati del GPS?",
                        AcceptLabel = "Sovrascrivi",
                        OnAccept = async () => 
                        {
                            await SetGpsPosition();
                        }
                    });
                } else {
                    await SetGpsPosition();
                }
            }
            catch (System.Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        });
    }

    /// <summary>
    /// Shows a waiting text, then the new position, or the previous one when no location came back,
    /// alerting any error message. Coordinates are stored only when the record already exists. Any
    /// exception leaves Position empty.
    /// </summary>
    private async Task SetGpsPosition()
    {
        try
        {
            // Saved so that a failed read can restore it after the waiting text replaced it.
            var oldPosition = Position;
            Position = "Acquisizione posizione in corso...";
            var value = await NavigationService.GetGpsLocation();
            if (value.Location != null)
            {
                Position = NavigationService.GetPosition(value.Location.Latitude, value.Location.Longitude);
                if (anagDest?.Exists ?? false)
                {
                    anagDest.Lat = value.Location.Latitude;
                    anagDest.Long = value.Location.Longitude;
                    new AnagDestRepository(Application.Current.One).Update(anagDest);
                }
            }
            else
            {
                Position = oldPosition;
                if (!string.IsNullOrEmpty(value.ErrorMsg))
                {
                    await App.CurrentPage.DisplayAlert("", value.ErrorMsg, "Ok");
                }
            }
        }
        catch
        {
            Position = "";
        }
    }

    public AnagDest AnagDest { 
        get => anagDest;
        set
        {
            if (SetAndNotifyIfChanged(ref anagDest, value))
            {
            }
        }
    }

    private void AnagDest_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only coordinate changes rebuild Position; other AnagDest changes are ignored.
        if (e.PropertyName == nameof(AnagDest.Lat) || e.PropertyName == nameof(AnagDest.Long))
        {
            Position = NavigationService.GetPosition(AnagDest.Lat, AnagDest.Long);
        }
    }

    public bool IsFullyEditable { get; set; }

    public bool IsEditable { get; set; }

    public string Position { 
        get => position; 
        set {
            if (SetAndNotifyIfChanged(ref position, value))
            {
            }
        } 
    }

    protected string position = string.Empty;

    public bool IsPositionAvailable { 
        get => isPositionAvailable; 
        protected set => SetAndNotifyIfChanged(ref isPositionAvailable, value); 
    }
    protected bool isPositionAvailable;

    /// <summary>
    /// Falls back to "Destinazione" plus Key.Cod only when RagSoc is null; an empty RagSoc is
    /// returned as is.
    /// </summary>
    public string Description => AnagDest?.RagSoc ?? $"Destinazione {AnagDest?.Key.Cod}";

    public ICommand LaunchMapNavigationCommand { get; private set; }
    public ICommand SetCurrentPositionCommand { get; private set; }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // When GetLocation parses the new text into a location, the coordinates are copied onto
        // AnagDest. IsPositionAvailable is true only for an existing record with a nonempty
        // Position.
        if (e.PropertyName == nameof(Position))
        {
            var location = NavigationService.GetLocation(Position);
            if (AnagDest != null && location != null) 
            {
                AnagDest.Lat = location.Latitude;
                AnagDest.Long = location.Longitude;
            }
            IsPositionAvailable = (AnagDest?.Exists ?? false) && !string.IsNullOrEmpty(Position);
        }
        else if (e.PropertyName == nameof(Anag))
        {
            Position = NavigationService.GetPosition(AnagDest?.Lat, AnagDest?.Long);
        }
    }
}
