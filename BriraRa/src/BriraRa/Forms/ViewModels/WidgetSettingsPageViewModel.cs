/*
 * Exposes the home-widget toggles held in Application.Current.DevicePreferences, plus whether each
 * toggle should be shown. The document stats toggle shows only when the app can emit documents;
 * the schedule toggle needs a licensed CRM module. The view model stores no state of its own:
 * getters read the application each time. Setters write through and notify only when the value
 * differs. The visibility properties never raise change notifications.
 */
using One.ViewModels;

using BriraRa.Constants;
using BriraRa.Repositories;

namespace BriraRa.Forms.ViewModels
{
    public class WidgetSettingsPageViewModel : ViewModel
    {
        public bool IsShowDocsTodayStatsVisible { get => Application.Current.CanEmitDocuments; }
        public bool IsShowTodayScheduleVisible { get => Application.Current.HasModuleLicensed(LicenseModules.Crm); }

        public bool ShowDocsTodayStats
        {
            get => Application.Current.DevicePreferences.ShowTodayStats;
            set
            {
                if (this.ShowDocsTodayStats != value)
                {
                    Application.Current.DevicePreferences.ShowTodayStats = value;
                    this.NotifyPropertyChanged(() => this.ShowDocsTodayStats);
                }
            }
        }
        public bool ShowTodaySchedule
        {
            get => Application.Current.DevicePreferences.ShowTodaySchedule;
            set
            {
                if (this.ShowTodaySchedule != value)
                {
                    Application.Current.DevicePreferences.ShowTodaySchedule = value;
                    this.NotifyPropertyChanged(() => this.ShowTodaySchedule);
                }
            }
        }
    }
}
