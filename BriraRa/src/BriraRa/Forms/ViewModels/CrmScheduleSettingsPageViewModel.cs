/*
 * Exposes the schedule display settings to a settings page by reading and writing
 * Application.Current.UserPreferences directly, with no copy held in the view model. Each setter
 * writes only when the value differs and then raises PropertyChanged for that property, so
 * bindings and the stored preference stay in step.
 */
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using LorleTec.Core.Data;
using LorleTec.Core.Extensions;
using One.ViewModels;
using BriraRa.Repositories;
using BriraRa.Constants;

namespace BriraRa.Forms.ViewModels
{
    public class CrmScheduleSettingsPageViewModel : ViewModel
    {
        public CrmScheduleSettingsPageViewModel()
        {
        }

        #region Properties

        public bool ScheduleShowWorkWeek
        {
            get => Application.Current.UserPreferences.ScheduleShowWorkWeek;
            set
            {
                // Comparing through the getter avoids rewriting the preference and raising a
                // notification when a bound control echoes back the same value.
                if (ScheduleShowWorkWeek != value)
                {
                    Application.Current.UserPreferences.ScheduleShowWorkWeek = value;
                    NotifyPropertyChanged(nameof(ScheduleShowWorkWeek));
                }
            }
        }

        /// <summary>
        /// The start and end times pass through as decimals unchanged, and nothing here keeps the
        /// start before the end.
        /// </summary>
        public decimal ScheduleWorkDayStartTime
        {
            get => Application.Current.UserPreferences.ScheduleWorkDayStartTime;
            set
            {
                if (ScheduleWorkDayStartTime != value)
                {
                    Application.Current.UserPreferences.ScheduleWorkDayStartTime = value;
                    NotifyPropertyChanged(nameof(ScheduleWorkDayStartTime));
                }
            }
        }

        public decimal ScheduleWorkDayEndTime
        {
            get => Application.Current.UserPreferences.ScheduleWorkDayEndTime;
            set
            {
                if (ScheduleWorkDayEndTime != value)
                {
                    Application.Current.UserPreferences.ScheduleWorkDayEndTime = value;
                    NotifyPropertyChanged(nameof(ScheduleWorkDayEndTime));
                }
            }
        }

        #endregion
    }

}
