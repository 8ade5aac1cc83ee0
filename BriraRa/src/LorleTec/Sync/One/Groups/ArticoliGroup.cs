/*
 * Builds the "ArticoliGroup" table-file group under a parent group and registers ten table files
 * in it, each receiving the shared session and this group as its parent.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    class ArticoliGroup: TableFilesGroup
	{
		public ArticoliGroup(SyncSessionBase session, TableFilesGroup parentGroup):base(session,parentGroup,"ArticoliGroup")
        {
			AddTableFile(new Articoli(session,this));
			AddTableFile(new ArticoliCliFor(session,this));
			AddTableFile(new ArticoliFreq(session,this));
			AddTableFile(new ArticoliKit(session,this));
			AddTableFile(new ArticoliLotti(session,this));
			AddTableFile(new ArticoliRiass(session,this));
			AddTableFile(new ArticoliUm(session,this));
			AddTableFile(new Matricole(session,this));
            // Catals is the only member here taken from the Units namespace rather than Tables, so
            // it is written with its full namespace.
            AddTableFile(new LorleTec.Sync.One.Units.Catals(session, this));
            AddTableFile(new Barcode(session, this));
        }
	}
}
