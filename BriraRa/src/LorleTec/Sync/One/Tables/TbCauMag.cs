/*
 * Describes one synced table to the sync framework. SqlSchema gives the CREATE TABLE text for the
 * subscriber copy. GetPublishedColumns builds the list of columns exchanged with subscribers, and
 * InitDataHolder registers a single data select that uses that list. Rows are shared only when
 * VisMob is 1, a test made once as an SQL filter and again per row in InPartitionData. Two columns
 * are left out for mobile upload subscribers on an older schema version.
 */
#region Using directives
using System;
using System.Data.Common;
using System.Data.SqlClient;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
#endregion

namespace LorleTec.Sync.One.Tables
{
    public class TbCauMag: TableFileOne
    {
        /// <summary>
        /// COLLATE NOCASE makes text comparisons on those columns case-insensitive. The primary key
        /// is the pair Az plus Cod, and Guid must also be unique on its own.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbCauMag](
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
	[DesSint] varchar(15) NULL COLLATE NOCASE,
	[Esis] varchar(1) NULL COLLATE NOCASE,
	[EsisIni] bit NULL,
	[Inv] bit NULL,
	[VisMob] bit NULL,
	[CodMagContr] int NULL,
	[CodCauContr] varchar(5) NULL COLLATE NOCASE,
	[ValResoCli] varchar(1) NULL COLLATE NOCASE,
    [ResoInvend] bit NULL,
	[TipoXE] tinyint NULL,
CONSTRAINT PK_TbCauMag PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// The second AddColumn argument marks nullability and follows the schema: only Az, Cod and
        /// Guid pass false, as they are NOT NULL there.
        /// </summary>
        protected DataColumns GetPublishedColumns (string dataSelect)
        {
            DataColumns result= new DataColumns(dataSelect)
        	.AddColumn("Az", StorageType.Short, false)
            .AddColumn("Cod", StorageType.String, false)
            .AddColumn("Guid", StorageType.Guid, false)
            .AddColumn("StaRec", StorageType.Byte, true)
            .AddColumn("VerRec", StorageType.Long, true)
            .AddColumn("DataIns", StorageType.DateTime, true)
            .AddColumn("DataMod", StorageType.DateTime, true)
            .AddColumn("UidIns", StorageType.String, true)
            .AddColumn("UidMod", StorageType.String, true)
            .AddColumn("Des", StorageType.String, true)
            .AddColumn("DesSint", StorageType.String, true)
            .AddColumn("Esis", StorageType.String, true)
            .AddColumn("EsisIni", StorageType.Bool, true)
            .AddColumn("Inv", StorageType.Bool, true)
            .AddColumn("VisMob", StorageType.Bool, true)
            .AddColumn("CodMagContr", StorageType.Integer, true)
            .AddColumn("CodCauContr", StorageType.String, true)
            .AddColumn("ValResoCli", StorageType.String, true);

            // Under a MobileUploadGroup root the two trailing columns depend on
            // SubscriberSchemaVer. At version 23 neither is added, at 24 only TipoXE is added, and
            // from 25 both are added. Any other root group always gets both.
            if ((!(RootGroup is Groups.MobileUploadGroup)) || (session.SubscriberSchemaVer >= 24)) 
                result.AddColumn("TipoXE", StorageType.Byte, true);

            if ((!(RootGroup is Groups.MobileUploadGroup)) || (session.SubscriberSchemaVer >= 25)) 
                result.AddColumn("ResoInvend", StorageType.Bool, true);

            return result;
            
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }


        public TbCauMag(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbCauMag")
        {
        }

        /// <summary>
        /// The SQL filter treats a null VisMob as 0, so only rows explicitly set to 1 are selected.
        /// FilterColumns takes VisMob from the same column list.
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns s = GetPublishedColumns("TbCauMag");
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = s, 
                FilterColumns = s.GetColumns("VisMob")
            });
        }

        /// <summary>
        /// Repeats the VisMob test for a single row, and also requires the base class check to
        /// pass.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            return (base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob"));
        }

    }
}
