/*
 * Synchronizes the Contatti table. Its rows can be assigned to up to five agents through CodAge to
 * CodAge5 and may link to Anag through AnaTipo and AnaCod. GetSqlWhereInit builds the SQL
 * condition passed as the select's last argument. InitDataHolder registers one DataSelectOne with
 * that condition and with the five agent columns as filter columns. InCurrentPartitionData applies
 * the same agent test in memory after the base test passes: a row qualifies when any non-empty
 * agent code is in the resolved <TBAGENTIREL_CODFIGLIO_LIST> text.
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
	public class Contatti : TableFileOne
	{
		
		/// <summary>
		/// Key is Az and Cod. AnaTipo and AnaCod are nullable, so a contact need not point to any
		/// Anag record. Lat and Long are real columns.
		/// </summary>
		protected override string SqlSchema { get { return "\r\nCREATE TABLE [Contatti](\r\n\t[Az] [smallint] NOT NULL,\r\n\t[AnaTipo] [varchar](1)  NULL COLLATE NOCASE,\r\n\t[AnaCod] [int] NULL,\r\n\t[Cod] [int] NOT NULL,\r\n\t[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,\r\n\t[StaRec] [tinyint] NULL,\r\n\t[VerRec] [bigint] NULL,\r\n\t[DataIns] [datetime] NULL,\r\n\t[DataMod] [datetime] NULL,\r\n\t[UidIns] [varchar](20) NULL COLLATE NOCASE,\r\n\t[UidMod] [varchar](20) NULL COLLATE NOCASE,\r\n\t[Contatto] [varchar](50) NULL COLLATE NOCASE,\r\n\t[Tel] [varchar](18) NULL COLLATE NOCASE,\r\n\t[Fax] [varchar](18) NULL COLLATE NOCASE,\r\n\t[Cel] [varchar](18) NULL COLLATE NOCASE,\r\n\t[Email] [varchar](100) NULL COLLATE NOCASE,\r\n\t[WebSite] [varchar](50) NULL COLLATE NOCASE,\r\n\t[Tipo] [varchar](5) NULL COLLATE NOCASE,\r\n\t[Predef] [bit] NULL,\r\n\t[CodExt] [varchar](10) NULL COLLATE NOCASE,\r\n\t[Note] [text] NULL,\r\n\t[Des] [varchar](100) NULL COLLATE NOCASE,\r\n\t[Ind] [varchar](100) NULL COLLATE NOCASE,\r\n\t[Cap] [varchar](9) NULL COLLATE NOCASE,\r\n\t[Citta] [varchar](50) NULL COLLATE NOCASE,\r\n\t[Prov] [varchar](2) NULL COLLATE NOCASE,\r\n\t[CodFis] [varchar](16) NULL COLLATE NOCASE,\r\n\t[ParIva] [varchar](11) NULL COLLATE NOCASE,\r\n\t[CodAge] [varchar](5) NULL COLLATE NOCASE,\r\n\t[CodAge2] [varchar](5) NULL COLLATE NOCASE,\r\n\t[CodAge3] [varchar](5) NULL COLLATE NOCASE,\r\n\t[CodAge4] [varchar](5) NULL COLLATE NOCASE,\r\n\t[CodAge5] [varchar](5) NULL COLLATE NOCASE,\r\n\t[CodMobile] [int] NULL,\r\n\t[Lat] [real] NULL,\r\n\t[Long] [real] NULL,\r\nCONSTRAINT PK_Contatti PRIMARY KEY(\r\n\t[Az],\r\n\t[Cod]\r\n)\r\n)\r\n"; } }
		
		/// <summary>
		/// Flags follow SqlSchema, with only Az, Cod and Guid passing false. The list puts Cod
		/// before AnaTipo and AnaCod, unlike the schema order, and does not include the schema's
		/// CodExt and CodMobile columns. Predef maps to Boolean, and Lat and Long map to Single.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
		{
			return 
			(
				new DataColumns(dataSelect)
				.AddColumn("Az", StorageType.Int16, false)
				.AddColumn("Cod", StorageType.Int32, false)
				.AddColumn("Guid", StorageType.Guid, false)
				.AddColumn("StaRec", StorageType.Byte, true)
				.AddColumn("VerRec", StorageType.Int64, true)
				.AddColumn("DataIns", StorageType.DateTime, true)
				.AddColumn("DataMod", StorageType.DateTime, true)
				.AddColumn("UidIns", StorageType.String, true)
				.AddColumn("UidMod", StorageType.String, true)
				.AddColumn("AnaTipo", StorageType.String, true)
				.AddColumn("AnaCod", StorageType.Int32, true)
				.AddColumn("Contatto", StorageType.String, true)
				.AddColumn("Tel", StorageType.String, true)
				.AddColumn("Fax", StorageType.String, true)
				.AddColumn("Cel", StorageType.String, true)
				.AddColumn("Email", StorageType.String, true)
				.AddColumn("WebSite", StorageType.String, true)
				.AddColumn("Tipo", StorageType.String, true)
				.AddColumn("Predef", StorageType.Boolean, true)
				.AddColumn("Note", StorageType.String, true)
				.AddColumn("Des", StorageType.String, true)
				.AddColumn("Ind", StorageType.String, true)
				.AddColumn("Cap", StorageType.String, true)
				.AddColumn("Citta", StorageType.String, true)
				.AddColumn("Prov", StorageType.String, true)
				.AddColumn("CodFis", StorageType.String, true)
				.AddColumn("ParIva", StorageType.String, true)
				.AddColumn("CodAge", StorageType.String, true)
				.AddColumn("CodAge2", StorageType.String, true)
				.AddColumn("CodAge3", StorageType.String, true)
				.AddColumn("CodAge4", StorageType.String, true)
				.AddColumn("CodAge5", StorageType.String, true)
				.AddColumn("Lat", StorageType.Single, true)
				.AddColumn("Long", StorageType.Single, true)
			);
		}
		
		/// <summary>
		/// Names Anag, which both queries join and whose condition GetSqlWhereInit embeds.
		/// </summary>
		public Contatti(SyncSessionBase session, TableFilesGroup parentGroup)
: base(session, parentGroup, "Contatti", new string[] { "Anag" })
		{
		}
		
		/// <summary>
		/// Builds the select condition: at least one of the five agent columns must be in the tag's
		/// list, and the Anag condition must also hold. The parentheses keep the ORs apart from the
		/// Anag text. Without them, X OR Y AND cond would bind as X OR (Y AND cond) and let rows
		/// skip the Anag condition.
		/// </summary>
		private static string GetSqlWhereInit(SyncSessionBase session)
		{
			return "(Contatti.codage in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage2 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage3 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage4 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage5 in <TBAGENTIREL_CODFIGLIO_LIST>) AND (" + Anag.GetSqlWhereInit(session) + ")";
		}
		
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// Incremental query: SysSyncData entries with Id after the previous sync id and up to
			// the max id, in Id order. The left joins keep entries whose Contatti or Anag row is
			// missing.
			string dataSelectQuery = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
			// Full query: the left join keeps contacts with no Anag record, leaving the Anag side
			// null when the condition is applied.
			string dataGroupSelectQuery = "from <TABLENAME> left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";
			DataColumns publishedColumns = this.GetPublishedColumns("Contatti");
			// FilterColumns lists all five agent columns, the same ones InCurrentPartitionData
			// reads.
			this.dataHolder.AddDataSelect(new DataSelectOne(this.name, dataSelectQuery, dataGroupSelectQuery, GetSqlWhereInit(session))
			{
				PublishedColumns = publishedColumns,
				FilterColumns = publishedColumns.GetColumns("CodAge", "CodAge2", "CodAge3", "CodAge4", "CodAge5")
			});
		}
		
		/// <summary>
		/// Only rows that pass the base test are checked further; when it returns false, the codes
		/// and the list are not read at all.
		/// </summary>
		protected override bool InCurrentPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
		{
			bool inCurrentPartition = base.InCurrentPartitionData(dataSelectName, dataRow, session);
			if (inCurrentPartition)
			{
				string dataCodAge = dataRow.Field<string>("CodAge").ToUpper();
				string dataCodAge2 = dataRow.Field<string>("CodAge2").ToUpper();
				string dataCodAge3 = dataRow.Field<string>("CodAge3").ToUpper();
				string dataCodAge4 = dataRow.Field<string>("CodAge4").ToUpper();
				string dataCodAge5 = dataRow.Field<string>("CodAge5").ToUpper();
				// The row codes and the list text are both upper-cased, so the match ignores case.
				string codFiglioIdList = base.DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
				// Each code is tried only when it is non-empty, then matched with its quotes. With
				// list ('A01','B02') and codes '' and 'b02', the empty one is skipped and the
				// second becomes 'B02' and matches, so the row is kept. Quoting stops a code like
				// A0 from matching inside 'A01'.
				inCurrentPartition =
				(
					(dataCodAge != "" && codFiglioIdList.Contains("'" + dataCodAge + "'")) ||
					(dataCodAge2 != "" && codFiglioIdList.Contains("'" + dataCodAge2 + "'")) ||
					(dataCodAge3 != "" && codFiglioIdList.Contains("'" + dataCodAge3 + "'")) ||
					(dataCodAge4 != "" && codFiglioIdList.Contains("'" + dataCodAge4 + "'")) ||
					(dataCodAge5 != "" && codFiglioIdList.Contains("'" + dataCodAge5 + "'"))
				);
			}
			// True only when the base test passed and at least one agent code matched the list.
			return inCurrentPartition;
		}
	}
}
