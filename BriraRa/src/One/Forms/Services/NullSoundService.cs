/*
 * Implements ISoundService with Beep and BeepError doing nothing and returning already completed
 * tasks.
 */
using System.Threading.Tasks;
using One.Core.Services;

namespace One.Forms.Services
{
    public class NullSoundService : ISoundService
    {
        public Task Beep() {
            return Task.CompletedTask;
        }

        public Task BeepError() {
            return Task.CompletedTask;
        }
    }
}
