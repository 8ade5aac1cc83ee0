/*
 * Defines a sync unit for a parent table, Stat, and two child tables, StatViste and StatVal, which
 * sit under Stat through Az and CodStat. Initialisation first registers the drop and create SQL
 * for each table. It then registers one data select per table, whose published columns, filter
 * columns and WHERE text decide which rows reach a partition. Partition checks add a per-row
 * CodAge test on top of the base rule. When a Stat row is taken, every StatViste and StatVal row
 * under it is read straight from the database and appended to the matching select's table, stamped
 * with the parent's transaction and operation.
 */
namespace LorleTec.Sync.One.Units
{
    using System;
    using System.Data.Common;
    using System.Linq;

    using LorleTec.Internal.Core.Data;
    using LorleTec.Internal.Core.Data.Virtual;
    using LorleTec.Internal.Core.Extensions;
    using LorleTec.Sync.Common;
    using DatabaseSchema = LorleTec.Internal.Core.Data.DatabaseSchema;

    /// <summary>
    /// Unit registered under the name "Stats". The same three table names act as schema keys,
    /// select names and, in AddRelatedRecords, SQL table names, so all of these uses must spell
    /// them alike.
    /// </summary>
    public class Stats : TableFileOne
    {
        /// <summary>
        /// Each table gets a drop statement and a create statement. The composite primary keys (Az,
        /// Cod), (Az, CodStat, Cod) and (Az, CodStat, Riga) tie each child row to its Stat row,
        /// while Guid is a separate unique key on every table.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            string dataName;

            // The name given to DataSchema is also the key used to reach it through dataSchemas on
            // the following lines, so both must be the same string.
            dataName = "Stat";
            AddDataSchema(new DataSchema(dataName));
            dataSchemas[dataName].TableDrop.Sql = "DROP TABLE IF EXISTS Stat";
            // Text columns, Guid included, are declared COLLATE NOCASE, in line with the
            // case-insensitive CodAge comparison done in InPartitionData.
            dataSchemas[dataName].Table.Sql = @"
CREATE TABLE [Stat](
	[Az] smallint NOT NULL,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[Note] varchar(200) NULL COLLATE NOCASE,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
    [DataAgg] datetime NULL,
CONSTRAINT PK_Stat PRIMARY KEY(
	[Az],
	[Cod]
)
)
";

            dataName = "StatViste";
            AddDataSchema(new DataSchema(dataName));
            dataSchemas[dataName].TableDrop.Sql = "DROP TABLE IF EXISTS StatViste";
            // StatViste rows hang under a Stat row through CodStat. Cod here is a tinyint and is
            // published as Byte, so one statistic's views are numbered 0 to 255.
            dataSchemas[dataName].Table.Sql = @"
CREATE TABLE [StatViste](
	[Az] smallint NOT NULL,
	[CodStat] int NOT NULL,
	[Cod] tinyint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
    [CodAge] varchar(5) NULL COLLATE NOCASE,
	[Gruppo] varchar(50) NULL COLLATE NOCASE,
	[DefVal1] varchar(255) NULL COLLATE NOCASE,
	[DefVal2] varchar(255) NULL COLLATE NOCASE,
	[DefVal3] varchar(255) NULL COLLATE NOCASE,
	[DefVal4] varchar(255) NULL COLLATE NOCASE,
	[DefVal5] varchar(255) NULL COLLATE NOCASE,
	[DefVal6] varchar(255) NULL COLLATE NOCASE,
	[DefVal7] varchar(255) NULL COLLATE NOCASE,
	[DefVal8] varchar(255) NULL COLLATE NOCASE,
	[DefDim1] varchar(255) NULL COLLATE NOCASE,
	[DefDim2] varchar(255) NULL COLLATE NOCASE,
	[DefDim3] varchar(255) NULL COLLATE NOCASE,
	[DefDim4] varchar(255) NULL COLLATE NOCASE,
	[DefDim5] varchar(255) NULL COLLATE NOCASE,
	[DefDim6] varchar(255) NULL COLLATE NOCASE,
	[DefDim7] varchar(255) NULL COLLATE NOCASE,
	[DefDim8] varchar(255) NULL COLLATE NOCASE,
	[DefDim9] varchar(255) NULL COLLATE NOCASE,
	[DefDim10] varchar(255) NULL COLLATE NOCASE,
    [Meta] varchar(255) NULL COLLATE NOCASE,
CONSTRAINT PK_StatViste PRIMARY KEY(
	[Az],
	[CodStat],
	[Cod]
)
)
";
            dataName = "StatVal";
            AddDataSchema(new DataSchema(dataName));
            dataSchemas[dataName].TableDrop.Sql = "DROP TABLE IF EXISTS StatVal";
            // StatVal rows are numbered by Riga under their Stat row. CodStatVista is a tinyint
            // like StatViste.Cod. The eight Val columns are decimal(18, 6), which allows up to 12
            // digits before the point and 6 after.
            dataSchemas[dataName].Table.Sql = @"
CREATE TABLE [StatVal](
	[Az] smallint NOT NULL,
	[CodStat] int NOT NULL,
	[Riga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
    [CodAge] varchar(5) NULL COLLATE NOCASE,
    [CodStatVista] tinyint NULL,
	[Val1] decimal(18, 6) NULL,
	[Val2] decimal(18, 6) NULL,
	[Val3] decimal(18, 6) NULL,
	[Val4] decimal(18, 6) NULL,
	[Val5] decimal(18, 6) NULL,
	[Val6] decimal(18, 6) NULL,
	[Val7] decimal(18, 6) NULL,
	[Val8] decimal(18, 6) NULL,
	[ValDim1] varchar(50) NULL COLLATE NOCASE,
	[DesDim1] varchar(150) NULL COLLATE NOCASE,
	[ValDim2] varchar(50) NULL COLLATE NOCASE,
    [DesDim2] varchar(150) NULL COLLATE NOCASE,
	[ValDim3] varchar(50) NULL COLLATE NOCASE,
    [DesDim3] varchar(150) NULL COLLATE NOCASE,
	[ValDim4] varchar(50) NULL COLLATE NOCASE,
    [DesDim4] varchar(150) NULL COLLATE NOCASE,
	[ValDim5] varchar(50) NULL COLLATE NOCASE,
    [DesDim5] varchar(150) NULL COLLATE NOCASE,
	[ValDim6] varchar(50) NULL COLLATE NOCASE,
    [DesDim6] varchar(150) NULL COLLATE NOCASE,
	[ValDim7] varchar(50) NULL COLLATE NOCASE,
    [DesDim7] varchar(150) NULL COLLATE NOCASE,
	[ValDim8] varchar(50) NULL COLLATE NOCASE,
    [DesDim8] varchar(150) NULL COLLATE NOCASE,
	[ValDim9] varchar(50) NULL COLLATE NOCASE,
    [DesDim9] varchar(150) NULL COLLATE NOCASE,
	[ValDim10] varchar(50) NULL COLLATE NOCASE,
    [DesDim10] varchar(150) NULL COLLATE NOCASE,
CONSTRAINT PK_StatVal PRIMARY KEY(
    [Az],
	[CodStat],
	[Riga]
)
)
";
        }

        /// <summary>
        /// Picks the column list by select name, ignoring case, so "stat" and "STAT" both give the
        /// Stat list. Any other name, including null, falls through to the StatVal list.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            if (String.Compare(dataSelect, "Stat", true) == 0)
                return GetPublishedColumnsStat(dataSelect);
            else if (String.Compare(dataSelect, "StatViste", true) == 0)
                return GetPublishedColumnsViste(dataSelect);
            else
                return GetPublishedColumnsVal(dataSelect);
        }

        protected DataColumns GetPublishedColumnsStat(string dataSelect)
        {
            DataColumns publishedColumns;

            // The false flag marks exactly the columns declared NOT NULL in the Stat create
            // statement (Az, Cod and Guid). Keep the two in step when columns are added or
            // changed.
            publishedColumns = new DataColumns(dataSelect)
                .AddColumn("Az", DatabaseSchema.StorageType.Int16, false)
                .AddColumn("Cod", DatabaseSchema.StorageType.Int32, false)
                .AddColumn("Guid", DatabaseSchema.StorageType.Guid, false)
                .AddColumn("StaRec", DatabaseSchema.StorageType.Byte)
                .AddColumn("VerRec", DatabaseSchema.StorageType.Int64)
                .AddColumn("DataIns", DatabaseSchema.StorageType.Date)
                .AddColumn("DataMod", DatabaseSchema.StorageType.Date)
                .AddColumn("UidIns", DatabaseSchema.StorageType.String)
                .AddColumn("UidMod", DatabaseSchema.StorageType.String)
                .AddColumn("Des", DatabaseSchema.StorageType.String)
                .AddColumn("Note", DatabaseSchema.StorageType.String)
                .AddColumn("CodAge", DatabaseSchema.StorageType.String)
                .AddColumn("DataAgg", DatabaseSchema.StorageType.Date);

            return publishedColumns;
        }

        protected DataColumns GetPublishedColumnsViste(string dataSelect)
        {
            DataColumns publishedColumns;

            // The non-null columns are the StatViste key plus Guid. This list places CodAge before
            // Des and Tipo, unlike the create statement.
            publishedColumns = new DataColumns(dataSelect)
                .AddColumn("Az", DatabaseSchema.StorageType.Int16, false)
                .AddColumn("CodStat", DatabaseSchema.StorageType.Int32, false)
                .AddColumn("Cod", DatabaseSchema.StorageType.Byte, false)
                .AddColumn("Guid", DatabaseSchema.StorageType.Guid, false)
                .AddColumn("StaRec", DatabaseSchema.StorageType.Byte)
                .AddColumn("VerRec", DatabaseSchema.StorageType.Int64)
                .AddColumn("DataIns", DatabaseSchema.StorageType.Date)
                .AddColumn("DataMod", DatabaseSchema.StorageType.Date)
                .AddColumn("UidIns", DatabaseSchema.StorageType.String)
                .AddColumn("UidMod", DatabaseSchema.StorageType.String)
                .AddColumn("CodAge", DatabaseSchema.StorageType.String)
                .AddColumn("Des", DatabaseSchema.StorageType.String)
                .AddColumn("Tipo", DatabaseSchema.StorageType.Byte)
                .AddColumn("Gruppo", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal1", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal2", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal3", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal4", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal5", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal6", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal7", DatabaseSchema.StorageType.String)
                .AddColumn("DefVal8", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim1", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim2", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim3", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim4", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim5", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim6", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim7", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim8", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim9", DatabaseSchema.StorageType.String)
                .AddColumn("DefDim10", DatabaseSchema.StorageType.String)
                .AddColumn("Meta", DatabaseSchema.StorageType.String);

            return publishedColumns;
        }

        protected DataColumns GetPublishedColumnsVal(string dataSelect)
        {
            DataColumns publishedColumns;

            // This list is rendered into the SELECT built in AddRelatedRecords, so every name here
            // must exist as a StatVal column.
            publishedColumns = new DataColumns(dataSelect)
                .AddColumn("Az", DatabaseSchema.StorageType.Int16, false)
                .AddColumn("CodStat", DatabaseSchema.StorageType.Int32, false)
                .AddColumn("Riga", DatabaseSchema.StorageType.Int32, false)
                .AddColumn("Guid", DatabaseSchema.StorageType.Guid, false)
                .AddColumn("StaRec", DatabaseSchema.StorageType.Byte)
                .AddColumn("VerRec", DatabaseSchema.StorageType.Int64)
                .AddColumn("DataIns", DatabaseSchema.StorageType.Date)
                .AddColumn("DataMod", DatabaseSchema.StorageType.Date)
                .AddColumn("UidIns", DatabaseSchema.StorageType.String)
                .AddColumn("UidMod", DatabaseSchema.StorageType.String)
                .AddColumn("CodAge", DatabaseSchema.StorageType.String)
                .AddColumn("CodStatVista", DatabaseSchema.StorageType.Byte)
                .AddColumn("Val1", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val2", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val3", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val4", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val5", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val6", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val7", DatabaseSchema.StorageType.Decimal)
                .AddColumn("Val8", DatabaseSchema.StorageType.Decimal)
                .AddColumn("ValDim1", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim1", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim2", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim2", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim3", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim3", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim4", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim4", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim5", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim5", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim6", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim6", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim7", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim7", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim8", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim8", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim9", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim9", DatabaseSchema.StorageType.String)
                .AddColumn("ValDim10", DatabaseSchema.StorageType.String)
                .AddColumn("DesDim10", DatabaseSchema.StorageType.String);

            return publishedColumns;
        }

        /// <summary>
        /// Supplies no tracking trigger statements for these tables, returning null rather than an
        /// array.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

        /// <summary>
        /// Passes the name "Stats" to the base along with the session and owning group. Tables and
        /// selects are registered in the overridden Init methods, not here.
        /// </summary>
        public Stats(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Stats")
        {
        }

        /// <summary>
        /// Registers the three selects parent first: Stat, then StatViste, then StatVal. Each one
        /// filters on CodAge and StaRec.
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            // A Stat row qualifies when its codage is in the list or is null or empty, and its
            // StaRec is null or 0. For example, codage NULL with StaRec NULL passes, while any
            // codage with StaRec 1 is dropped. The angle-bracket tokens are not resolved in this
            // class.
            string whereCommonStat = "(Stat.codage in <TBAGENTIREL_CODFIGLIO_LIST> or coalesce(Stat.codage, '') = '') and coalesce(Stat.StaRec, 0) = 0";
            // Incremental query over the change log. It takes the SysSyncData entries for the
            // current table with Id above the previous sync point and up to the maximum, in Id
            // order; for example, 100 and 150 give Ids 101 to 150. The left joins keep a log entry
            // even when the child row or its Stat row is missing, leaving those columns null.
            string joinSysSyncData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Stat on Stat.Az = <TABLENAME>.Az AND Stat.Cod = <TABLENAME>.CodStat where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // Full query for a child table. The inner join keeps only rows whose Stat parent
            // exists under the same Az, and the condition drops parents with a nonzero StaRec.
            string joinAll = @"from <TABLENAME> inner join Stat on Stat.Az = <TABLENAME>.Az AND Stat.Cod = <TABLENAME>.CodStat where <TABLENAME>.Az = <FILTER_PUBID> and coalesce(Stat.StaRec, 0) = 0";
            // Viste e Valori Stat
            DataColumns publishedColumns;
            string where;
            DataColumns filterColumns;

            // The Stat select uses the constructor that takes only the WHERE text, since its
            // filter refers to the Stat table alone.
            publishedColumns = GetPublishedColumns("Stat");
            where = whereCommonStat;
            filterColumns = publishedColumns
                .GetColumns("CodAge", "StaRec");
            dataHolder.AddDataSelect(new DataSelectOne("Stat", where) { PublishedColumns = publishedColumns, FilterColumns = filterColumns });

            where = whereCommonStat + " and (coalesce(StatViste.StaRec, 0) = 0 and (StatViste.codage in <TBAGENTIREL_CODFIGLIO_LIST> or coalesce(StatViste.codage, '') = ''))";
            // The child WHERE just built adds the same StaRec and codage tests on the child
            // itself, so a row passes only when both it and its parent pass. This is also why both
            // child queries join Stat.
            publishedColumns = GetPublishedColumns("StatViste");
            filterColumns = publishedColumns
                .GetColumns("CodAge", "StaRec");
            // StatViste gets both query forms, the log-driven one and the full one, with
            // <TABLENAME> standing for this table in each.
            dataHolder.AddDataSelect(new DataSelectOne("StatViste", joinSysSyncData, joinAll, where) { PublishedColumns = publishedColumns, FilterColumns = filterColumns });

            where = whereCommonStat + " and (coalesce(StatVal.StaRec, 0) = 0 and (StatVal.codage in <TBAGENTIREL_CODFIGLIO_LIST> or coalesce(StatVal.codage, '') = ''))";
            publishedColumns = GetPublishedColumns("StatVal");
            filterColumns = publishedColumns
                .GetColumns("CodAge", "StaRec");
            // StatVal follows the same pattern as StatViste, with its own StaRec and codage tests
            // appended to the Stat filter.
            dataHolder.AddDataSelect(new DataSelectOne("StatVal", joinSysSyncData, joinAll, where) { PublishedColumns = publishedColumns, FilterColumns = filterColumns });
        }

        /// <summary>
        /// Seleziona se il dato deve essere elaborato in base alla partizione
        /// </summary>
        /// <param name="dataSelectName">Nome del DataSelect da trattare, null = non specifico, quindi il metodo ritorna true</param>
        /// <param name="dataRow">Riga del DataTable</param>
        /// <param name="session">Sessione in corso</param>
        /// <returns>Ritorna TRUE se il dato deve essere elaborato (inviato al client o ricevuto), FALSE altrimenti</returns>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            bool inPartition;

            // The base rule runs first; a row it rejects is rejected here as well, without CodAge
            // being read.
            inPartition = base.InPartitionData(dataSelectName, dataRow, session);
            if (inPartition)
            {
                DataSelectOne dataSelectOne;

                dataSelectOne = (DataSelectOne)base.DataHolder.DataSelects[dataSelectName];

                string codAge;

                // Reading CodAge relies on every select in this unit publishing that column, which
                // all three column lists do.
                codAge = dataRow.Field<string>("CodAge");
                // Beyond the base rule, a row needs CodAge to be null or empty, or equal to
                // session.DataPartId ignoring case. For example, "a01" matches a partition "A01",
                // while "B02" does not.
                return (base.InPartitionData(dataSelectName, dataRow, session))
                    && (String.IsNullOrEmpty(codAge) || String.Compare(codAge, session.DataPartId, true) == 0);
            }
            else
                return inPartition;
        }

        /// <summary>
        /// For a Stat row, pulls in all its StatViste and StatVal rows and returns true. Any other
        /// select name is handed to the base class unchanged.
        /// </summary>
        public override bool AddReleatedPartitionData(string dataSelectName, IKeyValuePair rootDataRow, SyncSessionBase session)
        {
            if (String.Compare(dataSelectName, "Stat", true) == 0)
            {
                // Cerco e aggiungo le Viste e i Valori
                short az;
                int cod;

                // Az and Cod form the Stat key; Cod is matched against CodStat in the child
                // tables.
                az = rootDataRow.Field<short>("Az");
                cod = rootDataRow.Field<int>("Cod");
                // Views are loaded before values, and each call opens its own connection.
                AddRelatedRecords("StatViste", az, cod, rootDataRow, session);
                AddRelatedRecords("StatVal", az, cod, rootDataRow, session);
                // Returns true whether or not any child rows were found.
                return true;
            }
            else
                return base.AddReleatedPartitionData(dataSelectName, rootDataRow, session);
        }

        /// <summary>
        /// Reads the child rows of one Stat row straight from the database and appends them to the
        /// named select's table. The select name is used as the table name in the SQL, so it must
        /// be StatViste or StatVal.
        /// </summary>
        private void AddRelatedRecords(string dataSelectName, short az, int cod, IKeyValuePair rootDataRow, SyncSessionBase session)
        {
            using DbConnection dbConnection = session.CreateConnection(session.DbConnectionString);
            // The using declarations dispose the reader, command and connection in reverse order
            // when the method returns, after all rows are read.
            dbConnection.Open();

            string sql;
            
            // The query selects the aliased system columns first, then the select's published
            // columns. It filters only on az and codstat, so it loads child rows with a nonzero
            // StaRec or another codage, which the select's own WHERE text would leave out.
            sql = String.Format("select {0}, {1} from {2} where az = {3} and codstat = {4}", SystemColumns.GetInstance().ToSqlWithAlias(true), base.DataHolder.DataSelects[dataSelectName].PublishedColumns.ToString(), dataSelectName, LorleTec.Core.Conversions.ToSql(az), LorleTec.Core.Conversions.ToSql(cod));
            using DbCommand dbCommand = session.CreateCommand(sql, dbConnection);
            using DbDataReader dbDataReader = dbCommand.ExecuteReader();

            DataTable dataTable;

            // Rows go into the DataTable already held by the select, joining whatever that select
            // has collected so far.
            dataTable = base.DataHolder.DataSelects[dataSelectName].DataTable;
            while (dbDataReader.Read())
            {
                Row row;

                // Each reader row becomes a new Row, which is stamped with sync fields before it
                // is added to the table.
                row = dataTable.LoadRow(dbDataReader, false);
                // Sync identity and version come from the child's own Guid and VerRec.
                row.SetField<Guid>("SyncGuidRec", row.Field<Guid>("Guid"));
                row.SetField<long>("SyncVerRec", row.Field<long>("VerRec"));
                // Transaction and operation are copied from the parent row, so the child rows
                // carry the same transaction number and operation code as their Stat row.
                row.SetField<long>("SyncTransact", rootDataRow.Field<long>("SyncTransact"));
                row.SetField<byte>("SyncOper", rootDataRow.Field<byte>("SyncOper"));
                dataTable.Rows.Add(row);
            }
        }
    }
}
