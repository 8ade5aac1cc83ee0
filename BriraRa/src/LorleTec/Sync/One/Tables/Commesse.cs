/*
 * Synchronizes the Commesse table, keyed on Az and Cod, whose rows may point to an Anag record
 * through the nullable AnaTipo and AnaCod. One DataSelectOne pairs an incremental SysSyncData
 * query with a full query, both joined to Anag and filtered by the condition from
 * Anag.GetSqlWhereInit. The full query uses a left join, unlike Calend's inner join. A row with no
 * matching Anag record therefore reaches the where clause with null Anag columns instead of being
 * dropped by the join.
 */
using System;
using System.Linq;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Data.SqlClient;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Tables
{
	public class Commesse : TableFileOne
	{
		
		/// <summary>
		/// Only Guid carries COLLATE NOCASE here; Cod and the other text columns use the default
		/// collation, so they do not get the case-insensitive comparison the other tables give
		/// their text columns.
		/// </summary>
		protected override string SqlSchema { get { return "\r\nCREATE TABLE [Commesse](\r\n\t[Az] smallint NOT NULL,\r\n\t[Cod] varchar(10) NOT NULL,\r\n\t[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,\r\n\t[StaRec] tinyint NULL,\r\n\t[VerRec] bigint NULL,\r\n\t[DataIns] datetime NULL,\r\n\t[DataMod] datetime NULL,\r\n\t[UidIns] varchar(20) NULL,\r\n\t[UidMod] varchar(20) NULL,\r\n\t[Des] varchar(80) NULL,\r\n\t[DataAper] datetime NULL,\r\n\t[DataChius] datetime NULL,\r\n\t[DataScad] datetime NULL,\r\n\t[AnaTipo] varchar(1) NULL,\r\n\t[AnaCod] int NULL,\r\n\t[DocColTipo] varchar(4) NULL,\r\n\t[DocColAnno] smallint NULL,\r\n\t[DocColSerie] varchar(3) NULL,\r\n\t[DocColNr] int NULL,\r\n\t[DocColRiga] int NULL,\r\n CONSTRAINT PK_Commesse PRIMARY KEY\r\n(\r\n\t[Az],\r\n\t[Cod]\r\n)\r\n)\r\n"; } }
		
		/// <summary>
		/// Flags follow SqlSchema: Az, Cod and Guid pass false, all others true. DocColAnno is
		/// Int16 for its smallint column; AnaCod, DocColNr and DocColRiga are Int32 for their int
		/// columns.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
		{
			return
			(
				new DataColumns(dataSelect)
				.AddColumn("Az", StorageType.Int16, false)
				.AddColumn("Cod", StorageType.String, false)
				.AddColumn("Guid", StorageType.Guid, false)
				.AddColumn("StaRec", StorageType.Byte, true)
				.AddColumn("VerRec", StorageType.Int64, true)
				.AddColumn("DataIns", StorageType.DateTime, true)
				.AddColumn("DataMod", StorageType.DateTime, true)
				.AddColumn("UidIns", StorageType.String, true)
				.AddColumn("UidMod", StorageType.String, true)
				.AddColumn("Des", StorageType.String, true)
				.AddColumn("DataAper", StorageType.DateTime, true)
				.AddColumn("DataChius", StorageType.DateTime, true)
				.AddColumn("DataScad", StorageType.DateTime, true)
				.AddColumn("AnaTipo", StorageType.String, true)
				.AddColumn("AnaCod", StorageType.Int32, true)
				.AddColumn("DocColTipo", StorageType.String, true)
				.AddColumn("DocColAnno", StorageType.Int16, true)
				.AddColumn("DocColSerie", StorageType.String, true)
				.AddColumn("DocColNr", StorageType.Int32, true)
				.AddColumn("DocColRiga", StorageType.Int32, true)
			);
		}
		
		/// <summary>
		/// Depends on Anag, since both queries join Anag and use its filter.
		/// </summary>
		public Commesse(SyncSessionBase session, TableFilesGroup parentGroup)
: base(session, parentGroup, "Commesse", new string[] { "Anag" })
		{
		}
		
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// Incremental query: SysSyncData Ids after the previous sync id and up to the max id,
			// in Id order. The left joins keep an entry even when its Commesse row or the linked
			// Anag row is missing.
			string dataSelectQuery = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
			// Left join rather than inner: a Commesse row whose AnaTipo or AnaCod is null or
			// unmatched survives the join, and the Anag columns are null when the filter is
			// applied.
			string dataGroupSelectQuery = "from <TABLENAME> left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";
			// Both queries go in with tags unresolved; published columns are named for the
			// Commesse select.
			this.dataHolder.AddDataSelect(new DataSelectOne(this.name, dataSelectQuery, dataGroupSelectQuery, Anag.GetSqlWhereInit(session))
			{
				PublishedColumns = GetPublishedColumns("Commesse")
			});
		}
	}
}
