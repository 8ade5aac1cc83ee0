/*
 * Defines an Android permission type whose behaviour all comes from the Xamarin.Essentials base
 * class.
 */
using Android;
using Xamarin.Essentials;

namespace BriraRa.Forms
{
    internal class BluetoothPermissions : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public BluetoothPermissions()
        {
        }
    }
}
