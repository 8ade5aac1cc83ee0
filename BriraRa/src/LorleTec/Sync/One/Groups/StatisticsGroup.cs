/*
 * Registers the Stats unit as the only table file of the group named "StatisticsGroup" with the
 * second name "Stats".
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Units;

namespace LorleTec.Sync.One.Groups
{
    public class StatisticsGroup : TableFilesGroup
    {
        public StatisticsGroup(SyncSessionBase session)
            : base(session, "StatisticsGroup", "Stats")
        {
            AddTableFile(new Stats(session, this));
        }
    }
}
