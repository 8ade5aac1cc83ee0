/*
 * Offers a normal and an error beep, each as an awaitable Task.
 */
using System.Threading.Tasks;

namespace One.Core.Services
{

    public interface ISoundService
    {

        Task Beep();

        Task BeepError();

    }
}
