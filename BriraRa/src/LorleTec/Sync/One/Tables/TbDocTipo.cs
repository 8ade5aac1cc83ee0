/*
 * Registers the TbDocTipo table with the sync framework: its subscriber CREATE TABLE text, the
 * published column list, and one data select limited to rows whose VisMob is 1. The restriction
 * comes from SqlWhereInit, a public static method, so the condition text is available without an
 * instance. InPartitionData applies the same test to a single row and also requires the base class
 * check. The Cod key column is limited to four characters.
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
    public class TbDocTipo: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbDocTipo](
	[Az] smallint NOT NULL,
	[Cod] varchar(4) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[DesSint] varchar(15) NULL COLLATE NOCASE,
	[DocTipo] char(2) NULL COLLATE NOCASE,
	[CodNume] varchar(3) NULL COLLATE NOCASE,
	[IdIcona] tinyint NULL,
	[PropSerie] varchar(3) NULL COLLATE NOCASE,
	[CodCau] varchar(5) NULL COLLATE NOCASE,
	[CodMag] int NULL,
	[CodMagContr] int NULL,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[FlgInvio] tinyint NULL,
	[InvEmAge] bit NULL,
	[NrCopie] tinyint NULL,
    [CodDocPro] varchar(5) NULL COLLATE NOCASE,
    [VisMob] bit NULL,
CONSTRAINT PK_TbDocTipo PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// Az, Cod and Guid are the only entries published as non-nullable, matching their NOT NULL
        /// declarations. Every other column accepts null.
        /// </summary>
        protected DataColumns GetPublishedColumns (string dataSelect)
        {
            return new DataColumns(dataSelect)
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
            .AddColumn("DocTipo", StorageType.String, true)
            .AddColumn("CodNume", StorageType.String, true)
            .AddColumn("IdIcona", StorageType.Byte, true)
            .AddColumn("PropSerie", StorageType.String, true)
            .AddColumn("CodCau", StorageType.String, true)
            .AddColumn("CodMag", StorageType.Integer, true)
            .AddColumn("CodMagContr", StorageType.Integer, true)
            .AddColumn("AnaTipo", StorageType.String, true)
            .AddColumn("AnaCod", StorageType.Integer, true)
            .AddColumn("FlgInvio", StorageType.Byte, true)
            .AddColumn("InvEmAge", StorageType.Bool, true)
            .AddColumn("NrCopie", StorageType.Byte, true)
            .AddColumn("VisMob", StorageType.Bool, true)
            .AddColumn("CodDocPro", StorageType.String, true);
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }

        public TbDocTipo(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbDocTipo")
        {
        }

        /// <summary>
        /// The column is qualified with the table name, so the condition stays unambiguous inside a
        /// query that also reads another table's VisMob. coalesce treats null as 0, which excludes
        /// such rows.
        /// </summary>
        public static string SqlWhereInit()
        {
           return "coalesce(TbDocTipo.VisMob, 0) = 1";
        }


        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns s = GetPublishedColumns("TbDocTipo");
            // Uses SqlWhereInit rather than a literal, so this select and any other caller share
            // one condition text.
            dataHolder.AddDataSelect(new DataSelectOne(name, SqlWhereInit())
            {
                PublishedColumns = s, 
                FilterColumns = s.GetColumns("VisMob")
            });
        }

        /// <summary>
        /// Mirrors SqlWhereInit for a single row: the base check must pass and VisMob must read
        /// true.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            return (base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob"));
        }

    }
}
