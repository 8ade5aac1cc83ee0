/*
 * Registers the lookup and master table files under a parent group as the "TbGroup" group: mostly
 * Tb-prefixed tables, plus Budget and CanComm at the end. The files are added in this order.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
	internal class TbGroup : TableFilesGroup
	{
		public TbGroup(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "TbGroup")
		{
			AddTableFile(new TbAgenti(session, this));
			AddTableFile(new TbAgentiRel(session, this));
			AddTableFile(new TbAziende(session, this));
			AddTableFile(new TbCauMag(session, this));
			AddTableFile(new TbCauTra(session, this));
			AddTableFile(new TbDocPro(session, this));
			AddTableFile(new TbDocTipo(session, this));
			AddTableFile(new TbGCons(session, this));
			AddTableFile(new TbGMerc(session, this));
			AddTableFile(new TbIva(session, this));
			AddTableFile(new TbListini(session, this));
			AddTableFile(new TbMag(session, this));
			AddTableFile(new TbNote(session, this));
			// TbNum and TbNume are registered in MobileUploadGroup as well, so the same tables are
			// handled by both groups.
			AddTableFile(new TbNum(session, this));
			AddTableFile(new TbNume(session, this));
			AddTableFile(new TbPaga(session, this));
			AddTableFile(new TbPorto(session, this));
			AddTableFile(new TbRaggr(session, this));
			AddTableFile(new TbSGMerc(session, this));
			AddTableFile(new TbStrBar(session, this));
			AddTableFile(new TbVett(session, this));
			AddTableFile(new TbClsAna(session, this));
			AddTableFile(new Budget(session, this));
			AddTableFile(new CanComm(session, this));
		}
	}
}
