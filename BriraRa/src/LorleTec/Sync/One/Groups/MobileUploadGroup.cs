/*
 * Registers the table files of the mobile upload group (names "MobileUploadGroup" and "Mobile") in
 * a fixed order. Chiamate and Commesse are added only when the subscriber's schema version is
 * above 10, so subscribers at version 10 or below never get them.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;
using LorleTec.Sync.One.Units;

namespace LorleTec.Sync.One.Groups
{
    public class MobileUploadGroup : TableFilesGroup
    {
        public MobileUploadGroup(SyncSessionBase session)
            : base(session, "MobileUploadGroup", "Mobile")
        {
            AddTableFile(new Opzioni(session, this));
            AddTableFile(new Anag(session, this));
            AddTableFile(new AnagDest(session, this));
            AddTableFile(new ArticoliFreq(session, this));
            AddTableFile(new Docs(session, this));
            AddTableFile(new ScadenPag(session, this));
            AddTableFile(new TbNum(session, this));
            AddTableFile(new TbNume(session, this));
            AddTableFile(new Attiv(session, this));

            // serve solo in versione >= 11
            if (session.SubscriberSchemaVer > 10)
            {
                AddTableFile(new Chiamate(session, this));
                AddTableFile(new Commesse(session, this));
            }
        }
    }
}
