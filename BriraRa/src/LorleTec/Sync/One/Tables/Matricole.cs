/*
 * Publishes serial-number records and takes the description from the linked article rather than
 * from the serial-number row. MatricoleDataColumns rewrites the select list so that Des reads
 * Articoli.Des. InitDataHolder supplies two queries that join Articoli: a change query driven by
 * SysSyncData entries and a full query over current rows. The option
 * matricole.distribuisci.solodaclienti is read in Initialize before the base initialization. When
 * set, it limits both the full query and InPartitionData to rows with a nonzero UltAnaCod.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

using LorleTec.Sync.Common;
using LorleTec.Sync.One;

namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// Column list whose SQL text substitutes the article description for the serial number's own
    /// Des.
    /// </summary>
    internal class MatricoleDataColumns : DataColumns
    {
        public MatricoleDataColumns(string dataSelect)
            : base(dataSelect)
        { }

        public override string ToSql()
        {
            // Each column adds its SQL text plus a ", " separator, and the builder then strips the
            // last two characters. With columns Az, CodMatr and Matricole.Des the result is "<Az
            // sql>, <CodMatr sql>, Articoli.Des". An empty list yields an empty string because the
            // strip is skipped.
            System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder(columns.Count);
            foreach (DataColumn column in this.columns.Values)
            {
                // Only a column whose name equals "Matricole.Des", in any case, is replaced; every
                // other column uses its own ToSql.
                if (column.Name.Equals("Matricole.Des", StringComparison.OrdinalIgnoreCase))
                {
                    sqlBuilder.AppendFormat("{0}, ", "Articoli.Des");
                }
                else
                {
                    sqlBuilder.AppendFormat("{0}, ", column.ToSql());
                }
            }

            if (sqlBuilder.Length > 0)
            {
                sqlBuilder.Remove(sqlBuilder.Length - 2, 2);
            }

            return sqlBuilder.ToString();
        }
    }

    public class Matricole : TableFileOne
    {
        private const string TABLENAME = "Matricole";

        #region Schema

        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [Matricole](
	[Az] smallint NOT NULL,
	[CodMatr] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL,
	[CodArt] varchar(20) NULL COLLATE NOCASE,
	[UltAnaTipo] varchar(1) NULL COLLATE NOCASE,
	[UltAnaCod] int NULL,
	[RifDocTipo] varchar(4) NULL COLLATE NOCASE,
	[RifDocAnno] smallint NULL,
	[RifDocSerie] varchar(2) NULL COLLATE NOCASE,
	[RifDocNum] int NULL,
	[RifDocRiga] int NULL,
	[RifDocData] datetime NULL,
CONSTRAINT PK_Matricole PRIMARY KEY(
	[Az],
	[CodMatr]
)
)
";
            }
        }


        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns columns = new MatricoleDataColumns(dataSelect);

            columns.AddColumn("Az", StorageType.Int16, false)
                .AddColumn("CodMatr", StorageType.Str, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.Str, true)
                .AddColumn("UidMod", StorageType.Str, true)
                .AddColumn("CodArt", StorageType.Str, true)
                .AddColumn("UltAnaTipo", StorageType.Str, true)
                .AddColumn("UltAnaCod", StorageType.Int, true)
                .AddColumn("RifDocTipo", StorageType.Str, true)
                .AddColumn("RifDocAnno", StorageType.Int16, true)
                .AddColumn("RifDocSerie", StorageType.Str, true)
                .AddColumn("RifDocNum", StorageType.Int, true)
                .AddColumn("RifDocRiga", StorageType.Int, true)
                .AddColumn("RifDocData", StorageType.DateTime, true);

            // Subscribers below schema version 12 do not get Des in the column list, so their
            // select omits it entirely.
            if (session.SubscriberSchemaVer >= 12)
            {
                // Added last, so when present Des is the final published column.
                columns = columns.AddColumn("Des", StorageType.Str, true);
            }

            return columns;
        }
        #endregion

        #region Triggers
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Set from the session option in Initialize; false until then.
        /// </summary>
        protected bool distribuisciSoloDaClienti = false;
        #region Ctor
        public Matricole(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, TABLENAME)
        { }
        #endregion

        protected override void Initialize(SyncSessionBase session)
        {
            string soloDaClienti = session.GetOptionValue(this, "matricole.distribuisci.solodaclienti", "0");
            // Only the exact text "1" turns the restriction on. Any other value, including the "0"
            // default, leaves it off.
            distribuisciSoloDaClienti = soloDaClienti == "1";

            // The flag is set before the base initialization runs, so it is already in place for
            // whatever that call does.
            base.Initialize(session);
        }
        protected override void InitDataHolder(SyncSessionBase session)
        {

            // Change query: it starts from SysSyncData entries for this company and table whose Id
            // lies in the (previous, max] range, in Id order. The left joins keep an entry even
            // when the serial row or its article row is missing.
            var JoinPublishedTables_ChangeRows = $"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid "
                                                + "left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt "
                                                + "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>'"
                                                + " and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            // Full query: the inner join drops serials without a matching article. coalesce treats
            // a null StaRec as 0, so only rows with status 0 are sent.
            var JoinPublishedTables_AllRows = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt where <TABLENAME>.Az = <FILTER_PUBID> AND coalesce(Matricole.StaRec, 0) = 0";
            if (this.distribuisciSoloDaClienti)
            {
                // This narrows only the full query; changed rows are narrowed by InPartitionData.
                JoinPublishedTables_AllRows += " and UltAnaCod <> 0";
            }

            dataHolder.AddDataSelect(new DataSelectOne(name, JoinPublishedTables_ChangeRows, JoinPublishedTables_AllRows) { PublishedColumns = GetPublishedColumns(TABLENAME) });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            bool ok = base.InPartitionData(dataSelectName, row, session);
            // The extra test applies only to the select named after this table, compared ignoring
            // case.
            if (this.distribuisciSoloDaClienti && string.Compare(dataSelectName, TABLENAME, true) == 0)
            {
                ok = ok && row.Field<int>("UltAnaCod") != 0;
            }
            return ok;
        }
    }
}
