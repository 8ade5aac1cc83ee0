/*
 * Describes a menu entry that builds its target page by reflection and decides whether it can be
 * opened. Every constructor funnels into the five-argument one, whose PageFactory calls the target
 * type's parameterless constructor. The init and agent checks are captured once in field
 * initializers, so later profile changes do not reach Enabled. IsAccessAllowed defaults to a check
 * that always grants access.
 */
using BriraRa.Common.UI;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MenuItem = BriraRa.Common.UI.MenuItem;

namespace BriraRa.Forms.ViewModels
{
    public class MenuItemViewModel : MenuItem
    {
        public MenuItemViewModel() : this("", "", "", null, true) { }

        public MenuItemViewModel(Type targetType) : this("", "", "", targetType, true) { }

        public MenuItemViewModel(string title, string subtitle, Type targetType) : this(title, subtitle, "", targetType) { }

        public MenuItemViewModel(string title, string subtitle, string iconSource, Type targetType) : this(title, subtitle, iconSource, targetType, true) { }

        public MenuItemViewModel(string title, string subtitle, string iconSource, Type targetType, bool requireInit) : base(title, subtitle, iconSource, requireInit)
        {
            PageFactory = page => Task.FromResult((Page)Activator.CreateInstance(targetType));
        }

        private bool databaseConditions = Application.Current != null && !Application.Current.IsInitRequired;

        /// <summary>
        /// Passes when the profile's agent code equals the agent record's key code, or when that
        /// record exists.
        /// </summary>
        private bool agentConditions = Application.Current.CurrentProfile.CodAge == Application.Current.CurrentProfile.TbAgente.Key.Cod || Application.Current.CurrentProfile.TbAgente.Exists;

        private bool isAgentCodeZero = Application.Current.CurrentProfile.CodAge == "0";


        public Func<Page, Task<Page>> PageFactory { get; set; }

        public bool Enabled
        {
            get
            {
                // While init is still required, only entries not needing init qualify, and those
                // needing an agent also need a code other than "0"; otherwise the captured
                // database and agent checks apply too.
                if (Application.Current.IsInitRequired == true)
                    return !RequireInit && (!isAgentCodeZero || !RequireAgent);
                else
                    return (databaseConditions || !RequireInit) && (agentConditions && (!isAgentCodeZero || !RequireAgent));
            }
        }

        private static Func<Page, INavigation, Task<bool>> allowAccess = (page, navigation) =>
        {
            return Task.FromResult(true);
        };

        public Func<Page, INavigation, Task<bool>> IsAccessAllowed { get; set; } = allowAccess;
    }
}
