/*
 * Implements ISpeechService as a no-op: Status always reports Disabled, Setup, Start and Stop
 * return completed tasks, RegisterCommand ignores the command, and UnregisterCommand always
 * returns true.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using LorleTec.Foundations;
using static Xamarin.Essentials.Permissions;

namespace One.Forms.Services
{
    public class DummySpeechService : ObservableObject, ISpeechService
    {
        public SpeechServiceStatus Status => SpeechServiceStatus.Disabled;

        public Task Setup() => Task.CompletedTask;
        public Task Start() => Task.CompletedTask;
        public Task Stop() => Task.CompletedTask;

        public bool UnregisterCommand(SpeechCommand command) => true;
        public void RegisterCommand(SpeechCommand command) {
        }
    }
}
