/*
 * Defines a synchronised table of document rows keyed by company, type, year, series, number and
 * row, and decides which rows reach a partition. InitDataHolder registers one data selection with
 * a SQL filter. Sales documents pass only for the partition's own ReplUid or one of its child
 * codes, purchase documents pass for everyone, and rows with SyncDis set are dropped.
 * InPartitionData repeats that test on a single in-memory row, and both take their columns from
 * GetPublishedColumns. IsInitRequired can raise the base decision to a full init when the client
 * is recent and this table has more than 50,000 pending change entries.
 */
using System;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Extensions;
using StorageType = LorleTec.Internal.Core.Data.DatabaseSchema.StorageType;

namespace LorleTec.Sync.One.Tables
{
    public class DocStor: TableFileOne
    {
        protected override string SqlSchema
        {
            get 
            {
                // COLLATE NOCASE makes comparisons on the text columns case-insensitive; the
                // six-column primary key identifies one document row, and Guid must also be
                // unique.
                return @"
CREATE TABLE [DocStor](
	[Az] smallint NOT NULL,
	[Tipo] varchar(4) NOT NULL COLLATE NOCASE,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Riga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[DocTipo] char(2) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[Data] datetime NULL,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
	[CodDest] varchar(10) NULL COLLATE NOCASE,
	[TesSco1] decimal(8, 4) NULL,
	[TesSco2] decimal(8, 4) NULL,
	[TesScoC] decimal(8, 4) NULL,
	[TotImp] decimal(18, 2) NULL,
	[TotIva] decimal(18, 2) NULL,
	[Totale] decimal(18, 2) NULL,
	[CodArt] varchar(20) NULL COLLATE NOCASE,
	[DesArt] varchar(50) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
	[CodUmMag] varchar(3) NULL COLLATE NOCASE,
	[QtaMag] decimal(18, 6) NULL,
	[TipoOmag] tinyint NULL,
	[Prz] decimal(18, 6) NULL,
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[Sco3] decimal(8, 4) NULL,
	[Sco4] decimal(8, 4) NULL,
	[Sco5] decimal(8, 4) NULL,
	[Sco6] decimal(8, 4) NULL,
	[PrzNetto] decimal(18, 6) NULL,
	[Imp] decimal(18, 2) NULL,
    [DataCons] datetime NULL,
	[ReplUid] varchar(5) NULL COLLATE NOCASE,
    [SyncDis] bit NULL,
	[Evas] varchar(1) NULL COLLATE NOCASE,
	[QtaEvas] decimal(18, 6) NULL,
    [DocColTipo] varchar(4) NULL COLLATE NOCASE,
	[DocColAnno] smallint NULL,
	[DocColSerie] varchar(2) NULL COLLATE NOCASE,
	[DocColNr] int NULL,
	[DocColRiga] int NULL,
CONSTRAINT PK_DocStorico PRIMARY KEY(
	[Az],
	[Tipo],
	[Anno],
	[Serie],
	[Nr],
	[Riga]
)
)
";  
            }
        }
        /// <summary>
        /// The third argument is false exactly for the seven NOT NULL columns of the schema. Evas
        /// and QtaEvas exist in the schema but are not listed here, so they are not published.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns res = new DataColumns(dataSelect)
                .AddColumn(@"Az", StorageType.Int16, false)
				.AddColumn(@"Tipo", StorageType.AnsiString, false)
				.AddColumn(@"Anno", StorageType.Int16, false)
				.AddColumn(@"Serie", StorageType.AnsiString, false)
				.AddColumn(@"Nr", StorageType.Int32, false)
				.AddColumn(@"Riga", StorageType.Int32, false)
				.AddColumn(@"Guid", StorageType.Guid, false)
				.AddColumn(@"StaRec", StorageType.Byte, true)
				.AddColumn(@"VerRec", StorageType.Int64, true)
				.AddColumn(@"DataIns", StorageType.DateTime, true)
				.AddColumn(@"DataMod", StorageType.DateTime, true)
				.AddColumn(@"UidIns", StorageType.AnsiString, true)
				.AddColumn(@"UidMod", StorageType.AnsiString, true)
				.AddColumn(@"DocTipo", StorageType.AnsiString, true)
				.AddColumn(@"AnaTipo", StorageType.AnsiString, true)
				.AddColumn(@"AnaCod", StorageType.Int32, true)
				.AddColumn(@"Data", StorageType.DateTime, true)
				.AddColumn(@"CodAge", StorageType.AnsiString, true)
				.AddColumn(@"CodDest", StorageType.AnsiString, true)
				.AddColumn(@"TesSco1", StorageType.Decimal, true)
				.AddColumn(@"TesSco2", StorageType.Decimal, true)
				.AddColumn(@"TesScoC", StorageType.Decimal, true)
				.AddColumn(@"TotImp", StorageType.Decimal, true)
				.AddColumn(@"TotIva", StorageType.Decimal, true)
				.AddColumn(@"Totale", StorageType.Decimal, true)
				.AddColumn(@"CodArt", StorageType.AnsiString, true)
				.AddColumn(@"DesArt", StorageType.AnsiString, true)
				.AddColumn(@"CodUm", StorageType.AnsiString, true)
				.AddColumn(@"Qta", StorageType.Decimal, true)
				.AddColumn(@"CodUmMag", StorageType.AnsiString, true)
				.AddColumn(@"QtaMag", StorageType.Decimal, true)
				.AddColumn(@"TipoOmag", StorageType.Byte, true)
				.AddColumn(@"Prz", StorageType.Decimal, true)
				.AddColumn(@"Sco1", StorageType.Decimal, true)
				.AddColumn(@"Sco2", StorageType.Decimal, true)
				.AddColumn(@"Sco3", StorageType.Decimal, true)
				.AddColumn(@"Sco4", StorageType.Decimal, true)
				.AddColumn(@"Sco5", StorageType.Decimal, true)
				.AddColumn(@"Sco6", StorageType.Decimal, true)
				.AddColumn(@"PrzNetto", StorageType.Decimal, true)
				.AddColumn(@"Imp", StorageType.Decimal, true)
				.AddColumn(@"DataCons", StorageType.DateTime, true)
				.AddColumn(@"ReplUid", StorageType.AnsiString, true)
				.AddColumn(@"SyncDis", StorageType.Boolean, true)
				.AddColumn(@"DocColTipo", StorageType.AnsiString, true)
				.AddColumn(@"DocColAnno", StorageType.Int16, true)
				.AddColumn(@"DocColSerie", StorageType.AnsiString, true)
				.AddColumn(@"DocColNr", StorageType.Int32, true)
				.AddColumn(@"DocColRiga", StorageType.Int32, true)
            ;
            return res;
        }
        protected override string[] SqlTriggersSysTrack
        {
            // Null means this table contributes no tracking trigger statements.
            get { return null; }
        }
        /// <summary>
        /// Chains to the two-argument constructor with no parent group.
        /// </summary>
        public DocStor(SyncSessionBase session)
            : this(session, null)
        {
        }
        public DocStor(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "DocStor")
        {
        }
        protected override void InitDataHolder(SyncSessionBase session)
        {
			// Sales types OV, BV and FV pass only when ReplUid equals the partition id or appears
			// in the child code list, while purchase types OA, BA and FA pass whatever their
			// ReplUid. A null SyncDis counts as 0, and a null DocTipo matches neither IN list, so
			// such a row is excluded.
			string sql_InPart = "((<TABLENAME>.DocTipo IN ('OV', 'BV', 'FV') AND (<TABLENAME>.ReplUid = <FILTER_PARTID> OR <TABLENAME>.ReplUid IN <TBAGENTIREL_CODFIGLIO_LIST>)) OR <TABLENAME>.DocTipo IN ('OA', 'BA', 'FA')) AND COALESCE(<TABLENAME>.SyncDis, 0) = 0";
			DataColumns allColumns = GetPublishedColumns(name);//data_select_table
            // FilterColumns names the three columns the filter text reads; InPartitionData must
            // apply the same rule to single rows so both paths agree.
            dataHolder.AddDataSelect
            (
                new DataSelectOne
                (
                    name, 
					sql_InPart
                )
                {
                    PublishedColumns = allColumns,
                    FilterColumns = allColumns.GetColumns("ReplUid", "SyncDis", "DocTipo"),
                }
            );
        }

       
        protected override bool/*IN PARTITION TABLE*/
            InPartitionData(string dataSelectName, IKeyValuePair/*data_row*/ dataRow, SyncSessionBase session)
        {
            // DocTipo is upper-cased so the checks against the upper-case code lists below work
            // for any input case; a null stays null and makes the row fail.
            string doc_tipo = dataRow.Field<string>(@"DocTipo");
            DataSelect ds = dataHolder.DataSelects[dataSelectName];
            if (doc_tipo != null)
                doc_tipo = doc_tipo.ToUpper();
            // The expanded list holds quoted codes, such as 'A1','B2', so the row's ReplUid is wrapped
            // in quotes below to match whole codes only.
            string cod_figli_entire = ds.RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
            // The later equality test passes ignoreCase true, so the case of the partition id has
            // no effect on it.
            string part_id = session.DataPartId.ToLower();
            // Example: DocTipo 'bv' becomes 'BV' and is found in the sales list. With partition id
            // 'A10', ReplUid 'A12' and a child list containing 'A12', the quoted match succeeds
            // and the row is kept. DocTipo 'FA' is kept with any ReplUid. Every row also needs the
            // base check true and SyncDis false.
            return base.InPartitionData(dataSelectName, dataRow, session) &&
                (!dataRow.Field<bool>(@"SyncDis") && doc_tipo != null && (("OV BV FV".Contains(doc_tipo) && (string.Compare(dataRow.Field<string>(@"ReplUid"), part_id, true) == 0 || cod_figli_entire.Contains("'" + dataRow.Field<string>(@"ReplUid").ToUpper() + "'")))
                || "OA BA FA".Contains(doc_tipo)));
        }

        public override bool IsInitRequired(SyncSessionBase session, string transactionId)
        {
            bool res = base.IsInitRequired(session, transactionId);
            if (!res)
            {
                // A missing user agent becomes empty, so the prefix test below fails.
                string user_agent = session.UserAgent ?? "";
                session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (docstor).", user_agent));
                if (user_agent.StartsWith("BriraRa/"))
                {
                    int space_pos = user_agent.IndexOf(' ', 8);
                    if (space_pos != -1)
                    {
                        string agent_version = user_agent.Substring(8, space_pos - 8);
                        if (new Version(agent_version) >= new Version("3.8.0.0"))
                        {
                            // Counts this table's change-log entries in the session's publication,
                            // taken from session.Az, with an id above the previous sync id.
                            string sql = "select count(*) as c from SysSyncData where PubId = @PubId and Id > @PrecSyncDataId and Tabella in ('DocStor')";
                            long record_count = 0;
                            using (DbConnection conn = session.CreateConnection(session.DbConnectionString))
                            {
                                conn.Open();
                                using (DbCommand cmd = session.CreateCommand(sql, conn))
                                {
                                    DbParameter pub_id = cmd.CreateParameter();
                                    pub_id.ParameterName = "@PubId";
                                    pub_id.Value = session.Az;
                                    cmd.Parameters.Add(pub_id);
                                    DbParameter prec_sync_data_id = cmd.CreateParameter();
                                    prec_sync_data_id.ParameterName = "@PrecSyncDataId";
                                    prec_sync_data_id.Value = session.PrecSyncDataId;
                                    cmd.Parameters.Add(prec_sync_data_id);
                                    object value = cmd.ExecuteScalar();
                                    // A null or DBNull scalar leaves res false and record_count 0,
                                    // which the log line then shows.
                                    if (value != null && value != DBNull.Value)
                                    {
                                        record_count = Conversions.ToLong(value);
                                        // Strictly greater: 50,000 pending entries keep the
                                        // incremental path, while 50,001 forces an init.
                                        res = record_count > 50000;
                                    }
                                }
                            }
                            session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} vers. {1} controllo ottimizzazione init (docstor) - RecordCount {2} -> IntRequired {3}", user_agent, agent_version, record_count, res));
                        }
                        else
                        {
                            session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (docstor) - versione troppo vecchia {1}.", user_agent, agent_version));
                        }
                    }
                    else
                    {
                        session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (docstor) - agente non riconosciuto.", user_agent));
                    }
                }
            }
            return res;
        }
    }
}
