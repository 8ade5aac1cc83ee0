/*
 * Abstract base for one named data selection in a sync. It builds SELECT text from the shared
 * system columns, the caller's filter columns, its published columns and a from clause. It then
 * rewrites placeholder tags with session values and dialect-specific functions. Subclasses handle
 * custom tags and supply the DataTable that RowsCount reads and Dispose releases.
 */
using System;

using LorleTec.Core;

namespace LorleTec.Sync.Common {
    public abstract class DataSelect : DataSelectBase {
        /// <summary>
        /// Placeholder tokens found by exact, case-sensitive text replacement; the
        /// DIFF_DAY_FROM_NOW pair wraps a date expression.
        /// </summary>
        public class SELECT_TAG {
            public const string TABLENAME = "<TABLENAME>";
            public const string PARTID = "<PARTID>";
            public const string FILTER_PUBID = "<FILTER_PUBID>";
            public const string FILTER_PARTID = "<FILTER_PARTID>";
            public const string FILTER_PRECSYNCDATAID = "<FILTER_PRECSYNCDATAID>";
            public const string FILTER_MAXSYNCDATAID = "<FILTER_MAXSYNCDATAID>";
            public const string FUNCTION_DIFFDAYFROMNOW_BEGIN = "<DIFF_DAY_FROM_NOW>";
            public const string FUNCTION_DIFFDAYFROMNOW_END = "</DIFF_DAY_FROM_NOW>";
        }

        public string Name { get; private set; }

        public DataColumns PublishedColumns { get; set; }

        public DataColumns FilterColumns { get; set; }

        /// <summary>
        /// Used by SelectString, which replaces only this clause's &lt;TABLENAME&gt; tag.
        /// </summary>
        protected string fromClause;

        /// <summary>
        /// Used by SelectInitString, which replaces tags only after WhereClauseInit is appended.
        /// </summary>
        protected string fromClauseInit;

        public string WhereClauseInit { get; private set; }

        public DataSelect(string name) : this(name, "", "") {
        }

		public DataSelect(string name, string fromClause, string fromClauseInit) : this(name, fromClause, fromClauseInit, "") {
		}

		public DataSelect(string name, string fromClause, string fromClauseInit, string whereClauseInit) {
            Name = name;
            this.fromClause = fromClause;
            this.fromClauseInit = fromClauseInit;
            WhereClauseInit = whereClauseInit;
            PublishedColumns = new DataColumns(name);
            FilterColumns = new DataColumns(name);
        }

        /// <summary>
        /// The comma after the filter columns is added only when they render text. With system
        /// columns S, published P and from F, empty filters give "select S,  P F" and filter text X
        /// gives "select S, X, P F".
        /// </summary>
        public virtual string SelectString(DataColumns depFilterColumns) {
            string tmpColumns = depFilterColumns.ToSqlWithAlias();
            if (!string.IsNullOrEmpty(tmpColumns)) {
                tmpColumns += ",";
            }
            string tmpFromClause = ReplaceSelectTag(fromClause, SELECT_TAG.TABLENAME, this.Name);
            return string.Format("select {0}, {1} {2} {3}", SystemColumns.GetInstance().ToSqlWithAlias(), tmpColumns, PublishedColumns.ToSql(), tmpFromClause);
        }

        /// <summary>
        /// WhereClauseInit is joined with " and ", so fromClauseInit must already end in a where
        /// condition. &lt;TABLENAME&gt; is then replaced across the whole statement.
        /// </summary>
        public virtual string SelectInitString(DataColumns depFilterColumns) { 
            string tmpColumns = depFilterColumns.ToSqlWithAlias();
            if (!string.IsNullOrEmpty(tmpColumns)) {
                tmpColumns += ",";
            }
            string tmpSelect = string.Format("select {0}, {1} {2} {3}", SystemColumns.GetInstance().ToSqlWithAlias(true), tmpColumns, PublishedColumns.ToSql(), fromClauseInit); 
            if (!string.IsNullOrEmpty(WhereClauseInit)) {
                tmpSelect = tmpSelect + " and " + WhereClauseInit;
            }
            tmpSelect = ReplaceSelectTag(tmpSelect, SELECT_TAG.TABLENAME, this.Name);
            return tmpSelect;
        }

        public virtual bool HasData {
            get { return RowsCount != 0; }
        }

        /// <summary>
        /// Zero when DataTable or its Rows is null, which makes HasData false.
        /// </summary>
        public virtual int RowsCount { 
            get {
                int count = 0;
                if (DataTable != null && DataTable.Rows != null) {
                    count = DataTable.Rows.Count;
                }
                return count;
            }
        }

        public abstract string ReplaceSelectCustomTags(string sql, SyncSessionBase session);

        /// <summary>
        /// Only the FILTER_ tags go through Conversions.ToSql. &lt;PARTID&gt; gets the raw
        /// DataPartId with quotes doubled and null as empty, so O'Neil becomes O''Neil.
        /// </summary>
        public virtual string ReplaceSelectFilterTags(string sql, SyncSessionBase session) {
            sql = ReplaceSelectTag(sql, SELECT_TAG.FILTER_PUBID, Conversions.ToSql(session.Az));
            sql = ReplaceSelectTag(sql, SELECT_TAG.FILTER_PARTID, Conversions.ToSql(session.DataPartId));
            sql = ReplaceSelectTag(sql, SELECT_TAG.PARTID, (session.DataPartId ?? "").Replace("'", "''"));
            sql = ReplaceSelectTag(sql, SELECT_TAG.FILTER_PRECSYNCDATAID, Conversions.ToSql(session.PrecSyncDataId));
            sql = ReplaceSelectTag(sql, SELECT_TAG.FILTER_MAXSYNCDATAID, Conversions.ToSql(session.MaxSyncDataId));
            return sql;
        }

        /// <summary>
        /// SQLite turns &lt;DIFF_DAY_FROM_NOW&gt;x&lt;/DIFF_DAY_FROM_NOW&gt; into
        /// round(julianday('now') - julianday(x)). Others turn it into datediff(dd, x, getdate()).
        /// </summary>
        public virtual string ReplaceSelectFunctionTags(string sql, SyncSessionBase session) {
            if (session.SQLType == SyncSessionBase.SQLTypeEnum.SQLite) {
                sql = ReplaceSelectTag(sql, SELECT_TAG.FUNCTION_DIFFDAYFROMNOW_BEGIN, "round(julianday('now') - julianday(");
                sql = ReplaceSelectTag(sql, SELECT_TAG.FUNCTION_DIFFDAYFROMNOW_END, "))");
            } else {
                sql = ReplaceSelectTag(sql, SELECT_TAG.FUNCTION_DIFFDAYFROMNOW_BEGIN, "datediff(dd, ");
                sql = ReplaceSelectTag(sql, SELECT_TAG.FUNCTION_DIFFDAYFROMNOW_END, ", getdate())");
            }
            return sql;
        }

        public abstract string RetrieveCustomTagsSqlValue(string tag, SyncSessionBase session);

        /// <summary>
        /// Strips quotes from the tag's SQL literal before converting, so '42' gives 42. An empty
        /// result returns default(T).
        /// </summary>
        public virtual T RetrieveCustomTagsValue<T>(string tag, SyncSessionBase session) {
            string value = RetrieveCustomTagsSqlValue(tag, session).Replace("''", "").Replace("'", "");
            if (value == "") {
                return default(T);
            }
            return Conversions.ChangeType<T>(value);
        }

        /// <summary>
        /// Replaces every occurrence; a null tagValue removes the tag.
        /// </summary>
        public string ReplaceSelectTag(string sql, string tagName, string tagValue) {
            return sql.Replace(tagName, tagValue);
        }

        public virtual LorleTec.Internal.Core.Data.Virtual.DataTable DataTable { get; set; }

		/// <summary>
		/// The disposed flag makes repeat calls no-ops.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(!disposed) {
				disposed = true;

				if(DataTable != null) {
					DataTable.Dispose();
					DataTable = null;
				}

				CompleteDispose();
			}
		}
	}
}
