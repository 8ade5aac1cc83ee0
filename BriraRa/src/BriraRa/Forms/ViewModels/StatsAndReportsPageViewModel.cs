/*
 * Holds the statistics and reports view models side by side, both built with the same navigation
 * object, so one page can bind to each.
 */
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using One.Forms;
using BriraRa.Core.Binding;

namespace BriraRa.Forms.ViewModels;

internal class StatsAndReportsPageViewModel : ViewModelBase
{
    public StatsAndReportsPageViewModel(INavigation navigation)
    {
        StatisticPageViewModel = new StatisticPageViewModel(navigation);
        ReportsPageViewModel = new ReportsPageViewModel(navigation);
    }

    public ReportsPageViewModel ReportsPageViewModel { get; private set; }

    public StatisticPageViewModel StatisticPageViewModel { get; private set; }

}
