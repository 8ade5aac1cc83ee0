/*
 * Synchronizes the Calend table, keyed on Az, AnaTipo, AnaCod, CodDest and CodAge, with nine
 * nullable Recur datetime columns. Rows link to Anag through AnaTipo and AnaCod. InitDataHolder
 * registers one DataSelectOne with two queries. The incremental query reads SysSyncData, and the
 * full query reads the table. Both join Anag and are filtered by the condition from
 * Anag.GetSqlWhereInit, so calendar rows are limited by the same condition applied to Anag.
 */
using System;
using System.Linq;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Data.SqlClient;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Tables
{
	public class Calend : TableFileOne
	{
		
		/// <summary>
		/// Five-column primary key and a unique Guid; text columns use COLLATE NOCASE, so key
		/// comparisons such as CodDest and CodAge ignore letter case.
		/// </summary>
		protected override string SqlSchema { get { return "\r\nCREATE TABLE [Calend](\r\n\t[Az] smallint NOT NULL,\r\n\t[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,\r\n\t[AnaCod] int NOT NULL,\r\n\t[CodDest] varchar(10) NOT NULL COLLATE NOCASE,\r\n\t[CodAge] varchar(5) NOT NULL COLLATE NOCASE,\r\n\t[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,\r\n\t[StaRec] tinyint NULL,\r\n    [VerRec] bigint NULL,\r\n\t[DataIns] datetime NULL,\r\n\t[DataMod] datetime NULL,\r\n\t[UidIns] varchar(20) NULL COLLATE NOCASE,\r\n\t[UidMod] varchar(20) NULL COLLATE NOCASE,\r\n\t[RecurLun] datetime NULL,\r\n\t[RecurMar] datetime NULL,\r\n\t[RecurMer] datetime NULL,\r\n\t[RecurGio] datetime NULL,\r\n\t[RecurVen] datetime NULL,\r\n\t[RecurSab] datetime NULL,\r\n\t[RecurDom] datetime NULL,\r\n\t[RecurOraInizio] datetime NULL,\r\n\t[RecurOraFine] datetime NULL,\r\nCONSTRAINT PK_Calend PRIMARY KEY(\r\n    [Az],\r\n\t[AnaTipo],\r\n\t[AnaCod],\r\n\t[CodDest],\r\n\t[CodAge]\r\n)\r\n)\r\n"; } }
		
		/// <summary>
		/// Flags follow SqlSchema: the five key columns and Guid pass false. AnaCod is Int32 to
		/// match the int column, and each Recur column is a nullable DateTime.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
		{
			return 
			(
				new DataColumns(dataSelect)
				.AddColumn("Az", StorageType.Int16, false)
				.AddColumn("AnaTipo", StorageType.String, false)
				.AddColumn("AnaCod", StorageType.Int32, false)
				.AddColumn("CodDest", StorageType.String, false)
				.AddColumn("CodAge", StorageType.String, false)
				.AddColumn("Guid", StorageType.Guid, false)
				.AddColumn("StaRec", StorageType.Byte, true)
				.AddColumn("VerRec", StorageType.Int64, true)
				.AddColumn("DataIns", StorageType.DateTime, true)
				.AddColumn("DataMod", StorageType.DateTime, true)
				.AddColumn("UidIns", StorageType.String, true)
				.AddColumn("UidMod", StorageType.String, true)
				.AddColumn("RecurLun", StorageType.DateTime, true)
				.AddColumn("RecurMar", StorageType.DateTime, true)
				.AddColumn("RecurMer", StorageType.DateTime, true)
				.AddColumn("RecurGio", StorageType.DateTime, true)
				.AddColumn("RecurVen", StorageType.DateTime, true)
				.AddColumn("RecurSab", StorageType.DateTime, true)
				.AddColumn("RecurDom", StorageType.DateTime, true)
				.AddColumn("RecurOraInizio", StorageType.DateTime, true)
				.AddColumn("RecurOraFine", StorageType.DateTime, true)
			);
		}
		
		/// <summary>
		/// Returns null, so this table contributes no tracking trigger statements.
		/// </summary>
		protected override string[] SqlTriggersSysTrack { get { return null; } }
		
		/// <summary>
		/// Names Anag, the table both queries join on Az, Tipo and Cod.
		/// </summary>
		public Calend(SyncSessionBase session, TableFilesGroup parentGroup)
: base(session, parentGroup, "Calend", new string[] { "Anag" })
		{
		}
		
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// Incremental query over SysSyncData Ids after the previous sync id and up to the max
			// id, in Id order; 100 and 150 yield 101 to 150. The left joins keep entries whose
			// Calend row or Anag row is absent, with those columns null.
			string dataSelectQuery = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
			// Full query: the inner join drops Calend rows that have no Anag row with the same Az,
			// Tipo and Cod.
			string dataGroupSelectQuery = "from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";
			// The condition from Anag.GetSqlWhereInit is passed as the extra filter, and published
			// columns are named for the Calend select.
			this.dataHolder.AddDataSelect(new DataSelectOne(this.name, dataSelectQuery, dataGroupSelectQuery, Anag.GetSqlWhereInit(session))
			{
				PublishedColumns = GetPublishedColumns("Calend")
			});
		}
	}
}
