using System;

namespace BriraRa.Constants
{
    /// <summary>
    /// The licensed modules, one bit each in the mask the server sends ("license-modules") and
    /// DevicePreferences.LicenseModules keeps.
    /// </summary>
    [Flags]
    public enum LicenseModules
    {
        OrderEntry = 1,
        TentataVendita = 2,
        Crm = 4
    }
}
