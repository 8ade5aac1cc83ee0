using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace BriraRa.Forms.Platform
{
    /// <summary>
    /// Checks a runtime permission and, when it is not granted yet, asks the user for it.
    /// </summary>
    public static class RuntimePermissions
    {
        /// <summary>
        /// True when the permission is granted, at once or after the request.
        /// </summary>
        public static async Task<bool> CheckPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<TPermission>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<TPermission>();
            return status == PermissionStatus.Granted;
        }
    }
}
