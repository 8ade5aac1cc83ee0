/*
 * Describes the AnagAbb pairing table, which links two Anag codes (AnaCod1, AnaCod2) within a
 * company, and how its rows are selected for synchronization. The constructor declares Anag as a
 * table it depends on. InitDataHolder registers one data select with two queries and the Anag
 * filter. The sync query reads changed records from the SysSyncData log within an id range. The
 * init query reads the current rows that join a customer in Anag.
 */
namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// <para>File di scambio: Abbinamenti</para>
    /// <para>SqlSyncDirection: Upload</para>
    /// <para>SqlSyncOnTarget: none</para>
    /// <para>DistributeByCheck: none</para>
    /// <para>DistributeByTable: [Anag.VisMob = 1 && Anag.CodAge in <TBAGENTIREL_CODFIGLIO> + uAnag:([Guid, Tipo, CodAge, StaRap, Ces, AnaCodAge, AnaCodAge2, AnaCodAge3, AnaCodAge4, AnaCodAge5])] + [SysSyncData.Tabella = 'AnagAbb']</para>
    /// <para>SendOnlyActiveRecords: no</para>
    /// </summary>
    public class AnagAbb : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [AnagAbb](
	[Az] smallint NOT NULL,
	[AnaCod1] int NOT NULL,
	[AnaCod2] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,  
    [CodExtTras] varchar(10) NULL COLLATE NOCASE,
	[TipoVend1] tinyint NULL,
	[TipoVend2] tinyint NULL,
	[CodList] varchar(3) NULL COLLATE NOCASE,
CONSTRAINT PK_AnagAbb PRIMARY KEY(
	[Az],
	[AnaCod1],
	[AnaCod2]
)
)
";
            }
        }

        protected LorleTec.Sync.Common.DataColumns GetPublishedColumns(string dataSelect)
        {
            return new LorleTec.Sync.Common.DataColumns(dataSelect)
                .AddColumn("Az", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.SmallInteger, false)
                .AddColumn("AnaCod1", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer, false)
                .AddColumn("AnaCod2", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer, false)
                .AddColumn("Guid", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.BlobFixedSize, false)
                .AddColumn("StaRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("VerRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.BigInteger)
                .AddColumn("DataIns", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime)
                .AddColumn("DataMod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime)
                .AddColumn("UidIns")
                .AddColumn("UidMod")
                .AddColumn("CodExtTras")
                .AddColumn("TipoVend1", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("TipoVend2", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("CodList")
                ;
        }

        /// <summary>
        /// Returns null, so no change-tracking triggers are supplied for this table.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

        /// <summary>
        /// The extra array lists "Anag" as the table this one depends on.
        /// </summary>
        public AnagAbb(LorleTec.Sync.Common.SyncSessionBase session, LorleTec.Sync.Common.TableFilesGroup parentGroup)
            : base(session, parentGroup, "AnagAbb", new string[] { "Anag" })
        {
        }

        protected override void InitDataHolder(LorleTec.Sync.Common.SyncSessionBase session)
        {
            // Walks SysSyncData entries for this table and publisher with Id above the previous
            // sync and up to the current maximum, in Id order. The left joins keep entries whose
            // AnagAbb row or matching customer is missing, with those columns null.
            string sqlWhereSync = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = 'C' and (Anag.Cod = <TABLENAME>.AnaCod1 or Anag.Cod = <TABLENAME>.AnaCod2) where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // The inner join keeps only pairs where at least one code is a type C customer. A pair
            // whose two codes are both customers joins two Anag rows and so appears twice.
            string sqlWhereInit = @"from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = 'C' and (Anag.Cod = <TABLENAME>.AnaCod1 or Anag.Cod = <TABLENAME>.AnaCod2) where <TABLENAME>.Az = <FILTER_PUBID>";
            dataHolder.AddDataSelect
                (
                    new DataSelectOne(name, sqlWhereSync, sqlWhereInit, Anag.GetSqlWhereInit(session))
                    {
                        PublishedColumns = GetPublishedColumns("AnagAbb")
                    }
                );
        }
    }
}
