/*
 * Synchronizes the Budget table, whose rows are assigned to agents through CodAge. Its single
 * DataSelectOne gets no from clause, only a condition that keeps rows whose CodAge is in the list
 * the <TBAGENTIREL_CODFIGLIO_LIST> tag stands for. InPartitionData repeats that test in memory on
 * one row. It matches the row's quoted code against the resolved list text, on top of the base
 * partition test.
 */
using System;
using System.Linq;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Data.SqlClient;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Tables
{
	public class Budget : TableFileOne
	{
		
		/// <summary>
		/// Key is Az, CodAge and Cod; text columns compare case-insensitively through COLLATE
		/// NOCASE.
		/// </summary>
		protected override string SqlSchema { get { return "\r\nCREATE TABLE [Budget](\r\n\t[Az] smallint NOT NULL,\r\n\t[CodAge] varchar(5) NOT NULL COLLATE NOCASE,\r\n\t[Cod] varchar(5) NOT NULL COLLATE NOCASE,\r\n\t[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,\r\n\t[StaRec] tinyint NULL,\r\n    [VerRec] bigint NULL,\r\n\t[DataIns] datetime NULL,\r\n\t[DataMod] datetime NULL,\r\n\t[UidIns] varchar(20) NULL COLLATE NOCASE,\r\n\t[UidMod] varchar(20) NULL COLLATE NOCASE,\r\n\t[Des] varchar(50) NULL COLLATE NOCASE,\r\n\t[DaData] datetime NULL,\r\n\t[AData] datetime NULL,\r\n\t[Budget] decimal(18, 2) NULL,\r\n\t[Residuo] decimal(18, 2) NULL,\r\nCONSTRAINT PK_Budget PRIMARY KEY(\r\n\t[Az],\r\n\t[CodAge],\r\n\t[Cod]\r\n)\r\n)\r\n"; } }
		
		/// <summary>
		/// Nullability flags follow SqlSchema: the three key columns and Guid pass false, all
		/// others true.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
		{
			return 
			(
				new DataColumns(dataSelect)
				.AddColumn("Az", StorageType.Int16, false)
				.AddColumn("CodAge", StorageType.String, false)
				.AddColumn("Cod", StorageType.String, false)
				.AddColumn("Guid", StorageType.Guid, false)
				.AddColumn("StaRec", StorageType.Byte, true)
				.AddColumn("VerRec", StorageType.Int64, true)
				.AddColumn("DataIns", StorageType.DateTime, true)
				.AddColumn("DataMod", StorageType.DateTime, true)
				.AddColumn("UidIns", StorageType.String, true)
				.AddColumn("UidMod", StorageType.String, true)
				.AddColumn("Des", StorageType.String, true)
				.AddColumn("DaData", StorageType.DateTime, true)
				.AddColumn("AData", StorageType.DateTime, true)
				.AddColumn("Budget", StorageType.Decimal, true)
				.AddColumn("Residuo", StorageType.Decimal, true)
			);
		}
		
		/// <summary>
		/// Returns null, so no tracking trigger statements are supplied for this table.
		/// </summary>
		protected override string[] SqlTriggersSysTrack { get { return null; } }
		
		public Budget(SyncSessionBase session, TableFilesGroup parentGroup)
: base(session, parentGroup, "Budget")
		{
		}
		
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// Only a condition, not a full query: CodAge must be in the list the tag resolves to.
			string dataGroupSelectQuery = "<TABLENAME>.CodAge in <TBAGENTIREL_CODFIGLIO_LIST>";
			DataColumns publishedColumns = this.GetPublishedColumns("Budget");
			// CodAge is set as the filter column; it is also the only column the partition test
			// below reads.
			this.dataHolder.AddDataSelect(new DataSelectOne(this.name, dataGroupSelectQuery)
			{
				PublishedColumns = publishedColumns,
				FilterColumns = publishedColumns.GetColumns("CodAge")
			});
		}
		
		/// <summary>
		/// Narrows the base partition test to rows whose agent code is in the session's resolved
		/// code list.
		/// </summary>
		protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
		{
			// CodAge is declared NOT NULL in the schema; upper-casing both the code and the list
			// makes the match ignore case.
			string dataCodAge = dataRow.Field<string>("CodAge").ToUpper();
			string codFiglioIdList = base.DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
			// Wrapping the code in quotes avoids partial matches: with list text ('A01','B02') the
			// code a01 becomes 'A01' and is found, while A0 gives 'A0', which does not occur. The
			// list is retrieved before this line, even when the base test is false.
			return base.InPartitionData(dataSelectName, dataRow, session) && codFiglioIdList.Contains("'" + dataCodAge + "'");
		}
	}
}
