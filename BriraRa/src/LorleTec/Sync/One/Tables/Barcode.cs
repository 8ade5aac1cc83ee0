/*
 * Describes how the Barcode table is synchronized: a local table definition, the column list
 * published to clients, and the queries that pick the rows to send. InitDataHolder registers one
 * DataSelectOne. It pairs an incremental query over SysSyncData with a full query over the table.
 * Both queries join Articoli and carry the condition from Articoli.GetSqlWhereInit, so barcode
 * rows are limited by the same condition as articles.
 */
using System;
using System.Linq;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Data.SqlClient;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Tables
{
	public class Barcode : TableFileOne
	{
		
		/// <summary>
		/// Local table definition: the key is Az plus Code and Guid is unique. COLLATE NOCASE makes
		/// comparisons on the text columns ignore letter case.
		/// </summary>
		protected override string SqlSchema { get { return "\r\nCREATE TABLE [Barcode](\r\n\t[Az] smallint NOT NULL,\r\n\t[Code] varchar(20) NOT NULL COLLATE NOCASE,\r\n\t[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,\r\n\t[StaRec] tinyint NULL,\r\n    [VerRec] bigint NULL,\r\n\t[DataIns] datetime NULL,\r\n\t[DataMod] datetime NULL,\r\n\t[UidIns] varchar(20) NULL COLLATE NOCASE,\r\n\t[UidMod] varchar(20) NULL COLLATE NOCASE,\r\n\t[CodArt] varchar(20) NULL COLLATE NOCASE,\r\n\t[QtaConf] decimal(18, 6) NULL,\r\nCONSTRAINT PK_Barcode PRIMARY KEY(\r\n\t[Az],\r\n\t[Code]\r\n)\r\n)\r\n"; } }
		
		/// <summary>
		/// The third argument of each AddColumn follows NULL/NOT NULL in SqlSchema: the key columns
		/// and Guid pass false, every other column passes true.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
		{
			return 
			(
				new DataColumns(dataSelect)
				.AddColumn("Az", StorageType.Int16, false)
				.AddColumn("Code", StorageType.String, false)
				.AddColumn("Guid", StorageType.Guid, false)
				.AddColumn("StaRec", StorageType.Byte, true)
				.AddColumn("VerRec", StorageType.Int64, true)
				.AddColumn("DataIns", StorageType.DateTime, true)
				.AddColumn("DataMod", StorageType.DateTime, true)
				.AddColumn("UidIns", StorageType.String, true)
				.AddColumn("UidMod", StorageType.String, true)
				.AddColumn("CodArt", StorageType.String, true)
				.AddColumn("QtaConf", StorageType.Decimal, true)
			);
		}
		
		/// <summary>
		/// Returns null, so this table contributes no tracking trigger statements.
		/// </summary>
		protected override string[] SqlTriggersSysTrack { get { return null; } }
		
		/// <summary>
		/// Registers the table as Barcode and names Articoli, the table that both queries below
		/// join and whose condition they reuse.
		/// </summary>
		public Barcode(SyncSessionBase session, TableFilesGroup parentGroup)
: base(session, parentGroup, "Barcode", new string[] { "Articoli" })
		{
		}
		
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// Incremental query: SysSyncData entries for this publication and table whose Id is
			// after the previous sync id and up to the max id, in Id order; with 100 and 150 that
			// is Ids 101 to 150. The left join keeps an entry even when no Barcode row matches its
			// GuidRec, and the table columns then come back null.
			string dataSelectQuery = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
			// Full query: the inner join drops barcodes whose CodArt has no Articoli row in the
			// same Az.
			string dataGroupSelectQuery = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt where <TABLENAME>.Az = <FILTER_PUBID>";
			// Both queries are passed with their tags still unresolved.
			this.dataHolder.AddDataSelect(new DataSelectOne(this.name, dataSelectQuery, dataGroupSelectQuery, Articoli.GetSqlWhereInit(session))
			{
				PublishedColumns = GetPublishedColumns("Barcode")
			});
		}
	}
}
