/*
 * A command that succeeds without doing any work.
 */
namespace LorleTec.Sync.Common.Commands
{
    public class NopCommand: SyncCommandBase
    {
        public NopCommand()
        {
            // empty
        }

        protected override bool ExecuteCommand()
        {
            return true;
        }
    }
}
