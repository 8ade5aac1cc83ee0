/*
 * Exposes a Task, Initialization, that callers can await.
 */
using System.Threading.Tasks;

namespace LorleTec.Foundations
{
    public interface IAsyncInitialization
    {
        Task Initialization { get; }
    }
}
