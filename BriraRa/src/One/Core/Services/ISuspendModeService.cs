/*
 * Turns suspend mode on or off through one method taking a boolean flag.
 */
namespace One.Core.Services
{

    public interface ISuspendModeService
    {

        void EnableOrDisable(bool suspendMode);

    }
}
