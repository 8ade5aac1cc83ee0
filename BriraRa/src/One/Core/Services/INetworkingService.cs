/*
 * Reports only whether airplane mode is on, as a boolean.
 */
namespace One.Core.Services
{

    public interface INetworkingService
    {

        bool IsAirplaneModeOn();

    }
}
