/*
 * Builds the SQL that selects sync data for this variant and expands custom placeholders in it.
 * DataSelectOne supplies two default FROM clauses: one reads the SysSyncData change log joined to
 * the target table, and one reads the whole table for an initial load. ReplaceSelectCustomTags
 * scans the SQL for each scalar tag and then each list tag, and replaces every occurrence with a
 * value fetched from TbAgenti or TbAgentiRel. Fetched values go into the session's
 * DataSelectCustomTagsCache, so a key already cached is never queried again in that session, and
 * RetrieveCustomTagsSqlValue reuses the same cache.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Core;

namespace LorleTec.Sync.One
{
    public class DataSelectOne : LorleTec.Sync.Common.DataSelect
    {
        #region STATIC_TAG

        /// <summary>
        /// Placeholder names recognised by ReplaceSelectCustomTags; the angle brackets are part of
        /// each value, so the SQL must contain them literally.
        /// </summary>
        public class CUSTOM_TAG
        {
            /// <summary>Campo TbAgenti.PartId da TbAgenti where Cod = FILTER_PARTID.</summary>
            public const string TBAGENTI_PARTID = "<TBAGENTI_PARTID>";
            /// <summary>Elenco dei Cod figlio facenti parte della TbAgentiRel con CodPadre = FILTER_PARTID.</summary>
            public const string TBAGENTIREL_CODFIGLIO_LIST = "<TBAGENTIREL_CODFIGLIO_LIST>";
            /// <summary>Elenco dei Cod padre facenti parte della TbAgentiRel con CodFiglio = FILTER_PARTID.</summary>
            public const string TBAGENTIREL_CODPADRI_LIST = "<TBAGENTIREL_CODPADRI_LIST>";
            /// <summary>Elenco dei CodClsArt facenti parte della TbAgentiRel con CodPadre = FILTER_PARTID risolvendo anche TbAgenti (dalla TbAgentiRel il figlio) e le differenze delle liste CodClsArt.</summary>
            public const string TBAGENTI_CODCLSART_LIST = "<TBAGENTI_CODCLSART_LIST>";

            /// <summary>
            /// Scalar tags carry a field suffix, as in "&lt;TBAGENTI_PARTID&gt;.PartId", and end at
            /// the next space; the suffix names the TbAgenti column that is read.
            /// </summary>
            public static readonly string[] ScalarTags = new string[] { CUSTOM_TAG.TBAGENTI_PARTID };
            /// <summary>
            /// List tags stand alone and become a parenthesised, comma-separated list of converted
            /// values, or "()" when their query returns no rows.
            /// </summary>
            public static readonly string[] ListTags = new string[] { CUSTOM_TAG.TBAGENTIREL_CODFIGLIO_LIST, CUSTOM_TAG.TBAGENTI_CODCLSART_LIST, CUSTOM_TAG.TBAGENTIREL_CODPADRI_LIST };
            }
        #endregion

        /// <summary>
        /// Without explicit clauses, the incremental change-log query and the full-table init query
        /// below are used, with an empty initial WHERE.
        /// </summary>
        public DataSelectOne(String name) : this(name, DataSelectOne.fromClauseOne, DataSelectOne.fromClauseInitOne, "") { }
        public DataSelectOne(String name, String whereClauseInit) : this(name, DataSelectOne.fromClauseOne, DataSelectOne.fromClauseInitOne, whereClauseInit) { }
        public DataSelectOne(String name, String fromClause, String fromClauseInit) : this(name, fromClause, fromClauseInit, "") { }
        public DataSelectOne(String name, String fromClause, String fromClauseInit, String whereClauseInit) : base(name, fromClause, fromClauseInit, whereClauseInit) {  }

        /// <summary>
        /// Incremental query: one row per SysSyncData entry for the table, with Id in the range
        /// (FILTER_PRECSYNCDATAID, FILTER_MAXSYNCDATAID], in Id order; the left join keeps entries
        /// whose record no longer matches, leaving the table columns null.
        /// </summary>
        protected const String fromClauseOne = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
        /// <summary>
        /// Initial-load query: every row of the table whose Az equals the publication id, with no
        /// change-log filter.
        /// </summary>
        protected const String fromClauseInitOne = "from <TABLENAME> where Az = <FILTER_PUBID>";

        #region UTILITY

        /// <summary>Gestisce speciali chiavi tipo '<%CUSTOM%>'.</summary>
        /// <remarks>Si devono usare gli stessi valori impostati sul server dove in Solution di server se richiesto viene chiesto anche il campo Tag del [Pubblication] e gestita tale informazione nel metodo PublicationPrepareSql.</remarks>
        public override string ReplaceSelectCustomTags(string sql, SyncSessionBase session)
        {
            #region SCALAR

            foreach (String item in DataSelectOne.CUSTOM_TAG.ScalarTags)
            {
                int nextIndex = 0;
                // ReplaceSelectNextTableField returns the position after the inserted value, or -1
                // once the tag no longer occurs, which ends the loop.
                while (nextIndex != -1)
                {
                    nextIndex = this.ReplaceSelectNextTableField(ref sql, item, nextIndex, session);
                }
            }
            #endregion

            #region LIST

            foreach (String item in DataSelectOne.CUSTOM_TAG.ListTags)
            {
                int nextIndex = 0;
                // The first call replaces every occurrence of a list tag, so the next call finds
                // none and returns -1; the loop runs at most two rounds per tag.
                while (nextIndex != -1)
                {
                    nextIndex = this.ReplaceSelectNextTableList(ref sql, item, nextIndex, session);
                }
            }
            #endregion

            return sql;
        }

        /// <summary>
        /// Resolves one tag key on demand, for callers that hold the tag text rather than a whole
        /// SQL string; a key containing none of the tags yields an empty string.
        /// </summary>
        public override string RetrieveCustomTagsSqlValue(string tagKey, SyncSessionBase session)
        {
            String tagValue = "";

            if (tagKey.IndexOf("<TBAGENTI_PARTID>") != -1)
            {
                // For the scalar tag, the whole key, field suffix included, is both the cache key
                // and the source of the column name.
                tagValue = this.ReplaceAndCacheTableField(DataSelectOne.CUSTOM_TAG.TBAGENTI_PARTID, tagKey, session);
            }
            else if (tagKey.IndexOf("<TBAGENTIREL_CODFIGLIO_LIST>") != -1)
            {
                // The list resolver compares its argument to the constants by equality, so tagKey
                // must be exactly the list tag; any extra text makes it throw ArgumentException.
                tagValue = this.ReplaceAndCacheTableList(tagKey, session);
            }
            else if (tagKey.IndexOf("<TBAGENTIREL_CODPADRI_LIST>") != -1)
            {
                tagValue = this.ReplaceAndCacheTableList(tagKey, session);
            }
            else if (tagKey.IndexOf("<TBAGENTI_CODCLSART_LIST>") != -1)
            {
                tagValue = this.ReplaceAndCacheTableList(tagKey, session);
            }
            return tagValue;
        }

        /// <summary>Gestisce tag thas tato come colonna (Es. <TBAGENTI_PARTID>).</summary>
        int ReplaceSelectNextTableField(ref String sql, String tag, int startIndex, SyncSessionBase session)
        {
            // The search starts at startIndex, so text already substituted before that point is
            // not rescanned.
            startIndex = sql.IndexOf(tag, startIndex);
            if (startIndex != -1)
            {
                // The tag and its suffix run up to the next space; a tag with no space after it,
                // such as one at the very end of the SQL, throws ArgumentException.
                int endIndex = sql.IndexOf(" ", startIndex);
                if (endIndex == -1)
                    throw new ArgumentException(string.Format("Wrong tag sintax {0} in '{1}'", tag, sql));

                // Example: in "where Cod = <TBAGENTI_PARTID>.PartId and ..." the extracted text is
                // "<TBAGENTI_PARTID>.PartId".
                var extractCustomTag = sql.Substring(startIndex, endIndex - startIndex);
                var resolvedCustomTag = this.ReplaceAndCacheTableField(tag, extractCustomTag, session);
                // String.Replace swaps every occurrence of this exact tag-and-field text at once,
                // not only the one just found.
                sql = sql.Replace(extractCustomTag, resolvedCustomTag);
                // Continuing past the inserted value keeps the next search from matching inside
                // it; when the tag is not found, -1 is returned unchanged.
                startIndex = startIndex + resolvedCustomTag.Length;
            }

            return startIndex;
        }

        /// <summary>Gestisce tag thas tato come lista (Es. <TBAGENTIREL_CODFIGLIO_LIST>).</summary>
        int ReplaceSelectNextTableList(ref String sql, String tag, int startIndex, SyncSessionBase session)
        {
            startIndex = sql.IndexOf(tag, startIndex);
            if (startIndex != -1)
            {
                var resolvedCustomTag = this.ReplaceAndCacheTableList(tag, session);
                // All occurrences of the list tag are replaced in one go.
                sql = sql.Replace(tag, resolvedCustomTag);
                // Moving one character past the old position is enough because no occurrence
                // remains, so the next search returns -1.
                startIndex = startIndex + 1;
            }

            return startIndex;
        }

        /// <summary>
        /// Returns the SQL text for one scalar tag key, querying the database only when the key is
        /// not yet in the session cache.
        /// </summary>
        String ReplaceAndCacheTableField(String tag, String key, SyncSessionBase session)
        {
            if (!session.DataSelectCustomTagsCache.ContainsKey(key))
            {
                // Removing "<TAG>." leaves the column name, e.g. "PartId", which is placed into
                // the select list as written.
                var field = key.Replace(tag + ".", "");
                string sqlSelect = "";
                if (tag == DataSelectOne.CUSTOM_TAG.TBAGENTI_PARTID)
                {
                    // Reads the requested column of the agent row whose Cod equals <FILTER_PARTID>
                    // within the publication; both placeholders go through ReplaceSelectFilterTags
                    // before execution.
                    sqlSelect = String.Format("select {0} from TbAgenti where Az = <FILTER_PUBID> and Cod = <FILTER_PARTID>", field);
                    sqlSelect = this.ReplaceSelectFilterTags(sqlSelect, session);
                }
                else
                {
                    throw new ArgumentException(string.Format("Not implemented tag {0} in '{1}'", tag, key));
                }

                Object obj = null;
                // A separate connection is opened from the session connection string and disposed
                // after the single scalar read.
                using (DbConnection connRead = session.CreateConnection(session.DbConnectionString))
                {
                    connRead.Open();
                    obj = session.CreateCommand(sqlSelect, connRead).ExecuteScalar();
                }

                // The converted result is cached under the full key, so later calls with the same
                // key skip the query.
                session.DataSelectCustomTagsCache.Add(key, Conversions.ToSql(obj));
            }

            return session.DataSelectCustomTagsCache[key];
        }
        
                /// <summary>
                /// Builds and caches the parenthesised list for one list tag, keyed by the tag
                /// itself; each branch runs one query on its own connection, and any other tag
                /// throws ArgumentException.
                /// </summary>
                String ReplaceAndCacheTableList(String tag, SyncSessionBase session)
                {
                    if (!session.DataSelectCustomTagsCache.ContainsKey(tag))
                    {
                        String sqlSelect = "";
                        String result = "";

                        if (tag == DataSelectOne.CUSTOM_TAG.TBAGENTIREL_CODFIGLIO_LIST)
                        {
                            sqlSelect = "select CodFiglio from TbAgentiRel where Az = <FILTER_PUBID> and CodPadre = <FILTER_PARTID>";
                            sqlSelect = this.ReplaceSelectFilterTags(sqlSelect, session);

                            using (DbConnection connRead = session.CreateConnection(session.DbConnectionString))
                            {
                                connRead.Open();
                                using (DbCommand cmd = connRead.CreateCommand())
                                {
                                    cmd.CommandText = sqlSelect;
                                    cmd.CommandTimeout = 300; // 5 minute di attesa esecuzione
                                    using (DbDataReader reader = cmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            // Each value is appended with a trailing ", "; the
                                            // final separator is removed after the loop.
                                            result = result + Conversions.ToSql(reader.GetValue(0)) + ", ";
                                        }
                                    }
                                }
                            }

                            // Example: rows A and B give "A, B, " and then "(A, B)", with A and B
                            // in their ToSql form; no rows leave the text empty and yield "()".
                            if (result != "")
                                result = result.Remove(result.Length - 2, 2);

                            result = "(" + result + ")";
                        }
                        else if (tag == DataSelectOne.CUSTOM_TAG.TBAGENTIREL_CODPADRI_LIST)
                        {
                            // Unlike the child list above, the query itself removes duplicate
                            // parents with distinct.
                            sqlSelect = "select distinct CodPadre from TbAgentiRel where Az = <FILTER_PUBID> and CodFiglio = <FILTER_PARTID>";
                            sqlSelect = this.ReplaceSelectFilterTags(sqlSelect, session);

                            using (DbConnection connRead = session.CreateConnection(session.DbConnectionString))
                            {
                                connRead.Open();
                                using (DbCommand cmd = connRead.CreateCommand())
                                {
                                    cmd.CommandText = sqlSelect;
                                    cmd.CommandTimeout = 300; // 5 minute di attesa esecuzione
                                    using (DbDataReader reader = cmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            result = result + Conversions.ToSql(reader.GetValue(0)) + ", ";
                                        }
                                    }
                                }
                            }

                            if (result != "")
                                result = result.Remove(result.Length - 2, 2);

                            result = "(" + result + ")";
                        }
                        else if (tag == DataSelectOne.CUSTOM_TAG.TBAGENTI_CODCLSART_LIST)
                        {
                            // Joins each child relation to the child's TbAgenti row to read its
                            // CodClsArt text, which may hold several codes.
                            sqlSelect = "select TbAgenti.CodClsArt from TbAgentiRel inner join TbAgenti on TbAgentiRel.az = TbAgenti.az and TbAgentiRel.CodFiglio = TbAgenti.cod where TbAgentiRel.Az = <FILTER_PUBID> and TbAgentiRel.CodPadre = <FILTER_PARTID>";
                            sqlSelect = this.ReplaceSelectFilterTags(sqlSelect, session);

                            List<String> values = new List<string>();
                            using (DbConnection connRead = session.CreateConnection(session.DbConnectionString))
                            {
                                connRead.Open();
                                using (DbCommand cmd = connRead.CreateCommand())
                                {
                                    cmd.CommandText = sqlSelect;
                                    cmd.CommandTimeout = 300; // 5 minute di attesa esecuzione
                                    using (DbDataReader reader = cmd.ExecuteReader())
                                    {
                                        while (reader.Read())
                                        {
                                            // A NULL field counts as an empty string; splitting on
                                            // comma, space and semicolon turns "A, B" into "A", ""
                                            // and "B", so empty items can enter the list.
                                            String[] items = (reader.IsDBNull(0) ? "" : reader.GetString(0)).Split(',', ' ', ';');
                                            foreach (String item in items)
                                            {
                                                // Duplicates across all children are dropped,
                                                // keeping first-seen order.
                                                if (!values.Contains(item))
                                                    values.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            // Here emptiness is tested on the value count, and an empty-string
                            // item still counts as a value.
                            if (values.Count > 0)
                            {
                                foreach (String item in values)
                                {
                                    result = result + Conversions.ToSql(item) + ", ";
                                }
                                result = result.Remove(result.Length - 2, 2);
                            }

                            result = "(" + result + ")";
                        }
                        else
                        {
                            throw new ArgumentException(string.Format("Not implemented tag {0}", tag));
                        }

                        // Only lists built without error reach the cache; a failing query or an
                        // unknown tag leaves the cache unchanged.
                        session.DataSelectCustomTagsCache.Add(tag, result);
                    }

                    return session.DataSelectCustomTagsCache[tag];
                }
                #endregion
            }
        }
