/*
 * Keeps a local copy of the sales agent table and decides which agent rows a device receives.
 * GetPublishedColumns builds the column set, leaving out some trailing columns for mobile upload
 * root groups on older subscriber schemas. InitDataHolder registers one data select whose SQL
 * condition picks active rows for the device's own agent and for the agents listed by the two
 * TbAgentiRel tags. InPartitionData repeats the agent-code part of that condition for a single
 * row, reading the same tags from the registered data select, so InitDataHolder has to have run
 * first.
 */
using System;
using System.Linq;

using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.One.Groups;

namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// Local copy of the sales agent table; each device gets its own agent, the agents below it and
    /// the agents above it, all taken from TbAgentiRel.
    /// </summary>
    public class TbAgenti : TableFileOne
    {
        /// <summary>
        /// Az and Cod form the primary key, and every text column is COLLATE NOCASE, so code
        /// comparisons on the local copy ignore case.
        /// </summary>
        protected override string SqlSchema
        {
            get { return @"
CREATE TABLE [TbAgenti](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[UserName] varchar(50) NULL COLLATE NOCASE,
	[PropSerie] varchar(3) NULL COLLATE NOCASE,
	[PropSerie2] varchar(3) NULL COLLATE NOCASE,
	[PropCodCatal] varchar(5) NULL COLLATE NOCASE,
	[PrivPag] tinyint NULL,
	[PrivPorto] tinyint NULL,
	[PrivVett] tinyint NULL,
	[PrivDest] tinyint NULL,
	[PrivAge] tinyint NULL,
	[PrivList] tinyint NULL,
	[PrivSped] tinyint NULL,
	[PrivCauTra] tinyint NULL,
	[PrivPrz] tinyint NULL,
	[PrivSco] tinyint NULL,
	[PrivIva] tinyint NULL,
	[PrivCauMag] tinyint NULL,
	[PrivMag] tinyint NULL,
	[PrivOmag] tinyint NULL,
	[PrivGeAnagra] tinyint NULL,
    [PrivGeCont] tinyint NULL,
    [PrivGeAtt] tinyint NULL,
	[PrivGeArticoli] tinyint NULL,
	[PrivGeSca] tinyint NULL,
    [PrivVisSca] tinyint NULL,
	[PrivDoc] tinyint NULL,
    [PrivDesArt] tinyint NULL,
	[CodMag] int NULL,
	[GiorniDoc] smallint NULL,
	[PrivTipiDoc] varchar(25) NULL COLLATE NOCASE,
	[CodClsArt] varchar(100) NULL COLLATE NOCASE,
	[CodClsDocPro] varchar(5) NULL COLLATE NOCASE,
	[Password] varchar(30) NULL COLLATE NOCASE,
    [DataFineTurno] datetime NULL,
    [IdUltTurno] int NULL,
	[PrivChiam] tinyint NULL,
    [CodMagInvend] int NULL,
	[PrivTbListini] varchar(50) NULL COLLATE NOCASE,
	[PrivModAnagra] tinyint NULL,
CONSTRAINT PK_TbAgenti PRIMARY KEY(
	[Az],
	[Cod]
)
)
"; }
        }

        /// <summary>
        /// Reads RootGroup and session from the base class, so the result depends on which group
        /// and subscriber the table was built for.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // Columns are published in the order they are added here, which is not the schema
            // order; the version-gated columns always come last.
            DataColumns columns = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Short, false)
                .AddColumn("Cod", StorageType.Text, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.Text, true)
                .AddColumn("UidMod", StorageType.Text, true)
                .AddColumn("Des", StorageType.Text, true)
                .AddColumn("UserName", StorageType.Text, true)
                .AddColumn("PropSerie", StorageType.Text, true)
                .AddColumn("PropCodCatal", StorageType.Text, true)
                .AddColumn("PrivPag", StorageType.Byte, true)
                .AddColumn("PrivPorto", StorageType.Byte, true)
                .AddColumn("PrivVett", StorageType.Byte, true)
                .AddColumn("PrivDest", StorageType.Byte, true)
                .AddColumn("PrivAge", StorageType.Byte, true)
                .AddColumn("PrivList", StorageType.Byte, true)
                .AddColumn("PrivSped", StorageType.Byte, true)
                .AddColumn("PrivCauTra", StorageType.Byte, true)
                .AddColumn("PrivPrz", StorageType.Byte, true)
                .AddColumn("PrivSco", StorageType.Byte, true)
                .AddColumn("PrivIva", StorageType.Byte, true)
                .AddColumn("PrivCauMag", StorageType.Byte, true)
                .AddColumn("PrivMag", StorageType.Byte, true)
                .AddColumn("PrivOmag", StorageType.Byte, true)
                .AddColumn("PrivGeAnagra", StorageType.Byte, true)
                .AddColumn("PrivGeArticoli", StorageType.Byte, true)
                .AddColumn("PrivGeSca", StorageType.Byte, true)
                .AddColumn("PrivVisSca", StorageType.Byte, true)
                .AddColumn("PrivDoc", StorageType.Byte, true)
                .AddColumn("PrivDesArt", StorageType.Byte, true)
                .AddColumn("CodMag", StorageType.Integer, true)
                .AddColumn("GiorniDoc", StorageType.Short, true)
                .AddColumn("PrivTipiDoc", StorageType.Text, true)
                .AddColumn("CodClsArt", StorageType.Text, true)
                .AddColumn("CodClsDocPro", StorageType.Text, true)
                .AddColumn("Password", StorageType.Text, true)
                .AddColumn("DataFineTurno", StorageType.Date, true)
                .AddColumn("IdUltTurno", StorageType.Integer, true)
                .AddColumn("PrivGeCont", StorageType.Byte, true)
                .AddColumn("PrivGeAtt", StorageType.Byte, true)
                .AddColumn("PrivChiam", StorageType.Byte, true);
            // The last three columns are sent to mobile upload subscribers only when their schema
            // version is at least 20, 25 or 26; other root groups always get them. A device on an
            // older schema would not have these columns locally.
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 20)
            {
                columns.AddColumn("PropSerie2", StorageType.Text, true);
            }
            // For example, a mobile upload subscriber on schema version 22 gets PropSerie2 but
            // neither CodMagInvend nor the two columns that need version 26.
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 25)
            {
                columns.AddColumn("CodMagInvend", StorageType.Integer, true);
            }
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 26)
            {
                // PrivTbListini and PrivModAnagra share the threshold of 26, so they are added
                // together.
                columns.AddColumn("PrivTbListini", StorageType.Text, true)
                .AddColumn("PrivModAnagra", StorageType.Byte, true);
            }
            // A new DataColumns is built on each call, so the version checks are made again every
            // time.
            return columns;
        }

        protected override string[] SqlTriggersSysTrack { get { return null; } }

        /// <summary>
        /// Passes the same table name that the CREATE TABLE statement uses.
        /// </summary>
        public TbAgenti(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, @"TbAgenti")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Only active rows, meaning StaRec of 0 or NULL, are sent. The two list tags are
            // expanded into SQL lists of quoted agent codes.
            string condition = "(<TABLENAME>.StaRec = 0 OR <TABLENAME>.StaRec IS NULL) AND (<TABLENAME>.Cod = <FILTER_PARTID> OR <TABLENAME>.Cod in <TBAGENTIREL_CODFIGLIO_LIST> OR <TABLENAME>.Cod in <TBAGENTIREL_CODPADRI_LIST>)";

            // The select is named after the table, and InitDataHolder passes the same name to
            // DataSelectOne.
            DataColumns columns = GetPublishedColumns("TbAgenti");

            // Cod is the only filter column, because it is the only field InPartitionData reads
            // from the row.
            this.dataHolder.AddDataSelect(new DataSelectOne(name, condition) 
            { 
                PublishedColumns = columns,
                FilterColumns = columns.GetColumns("Cod")
            });
        }

        /// <summary>
        /// Returns true only when the base check passes and the row's agent code is the session's
        /// partition id or appears in either tag list.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // May be null, and string.Compare then fails to match the partition id.
            string agenteCod = dataRow.Field<string>("Cod");

            // verifico se slave dipendente o padre
            DataSelect dataSelect = this.DataHolder.DataSelects[dataSelectName];
            // Both lists are turned to upper case so the Contains checks below ignore case the way
            // the NOCASE columns do. The agent code is turned to upper case as well before the
            // checks.
            string codFigliList = dataSelect.RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
            // Each tag value is the quoted, comma-separated list that goes inside the SQL in
            // clause, so it can be searched with Contains.
            string codPadriList = dataSelect.RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODPADRI_LIST>", session).ToUpper();

            // The code is wrapped in quotes before the search, so a short code cannot match inside
            // a longer one. For example, with partition id A01 and a child list of ('B07','C12'),
            // a row with Cod b07 becomes 'B07', is found in the list and is kept. A row with Cod
            // B0 becomes 'B0', which is not in that list, so it is dropped.
            return
                base.InPartitionData(dataSelectName, dataRow, session) &&
                (
                    string.Compare(agenteCod, session.DataPartId, true) == 0
                    || codFigliList.Contains(("'" + agenteCod + "'").ToUpper())
                    || codPadriList.Contains(("'" + agenteCod + "'").ToUpper())
                );
        }

    }
}
