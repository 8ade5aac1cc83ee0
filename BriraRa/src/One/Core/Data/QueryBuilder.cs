/*
 * Turns entity metadata into SQL text and ADO.NET commands for a local storage. Each command
 * builder reads the EntityMetadata for a type and walks its primary key fields, then its other
 * fields. It builds column lists and conditions in StringBuilders and adds one typed input
 * parameter for each placeholder, but sets no values; callers fill those afterwards by field name.
 * Select text comes from one PrepareCommand routine, which either fills a command or only returns
 * text. BuildWhere turns a tree of Filter objects into a condition string with the values written
 * inline.
 */
using One.Core.Extensions;
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Text;
using LorleTec.Core;

namespace One.Core.Data
{
    public class QueryBuilder
    {
        public EntityMetadata GetEntityMetadata(Type type)
        {
            return EntityMetadata.GetMetadata(type);
        }

        public DbCommand GetInsertCommand(ILocalStorage storage, Type type)
        {
            var command = storage.CreateCommand();
            var meta = this.GetEntityMetadata(type);

            var sbColumns = new StringBuilder();
            var sbValues = new StringBuilder();

            foreach (var prop in meta.PrimaryKeyFields.Union(meta.Fields))
            {
                // Column and placeholder lists grow in step, so the single length check on
                // sbColumns decides the comma for both.
                if (sbColumns.Length > 0)
                {
                    sbColumns.Append(',');
                    sbValues.Append(',');
                }
                sbColumns.Append(prop.FieldName);
                sbValues.AppendFormat("@{0}", prop.FieldName);
                // The parameter is named by the bare field name while the text uses @FieldName,
                // and Repository.Create looks it up by the bare name. The DbType comes from the
                // property's CLR type through ToDbType.
                var parameter = command.AddParameter(prop.FieldName, prop.PropertyInfo.PropertyType.ToDbType());
                parameter.Direction = ParameterDirection.Input;
            }

            command.CommandText = string.Format(
                "INSERT INTO [{0}] ({1}) VALUES ({2})",
                meta.TableName, sbColumns.ToString(), sbValues.ToString()
            );

            return command;
        }

        public DbCommand GetSelectCommand(ILocalStorage storage, Type type)
        {
            // The default select filters on the full primary key, which is the shape Repository
            // uses to read one entity by key.
            return GetSelectCommand(storage, type, WhereClauseTypes.PrimaryKey);
        }

        public DbCommand GetSelectCommand(ILocalStorage storage, Type type, WhereClauseTypes addWhereClause)
        {
            var command = storage.CreateCommand();

            PrepareCommand(type, addWhereClause, command);

            return command;
        }

        public string GetSelectCommandText(Type type, WhereClauseTypes addWhereClause)
        {
            // Passes no command, so no parameters are created and the caller must supply them
            // under the field names.
            return PrepareCommand(type, addWhereClause);
        }

        private string PrepareCommand(Type entityType, WhereClauseTypes addWhereClause, DbCommand command = null)
        {
            // When command is null only the text is produced. A Company request on an entity
            // without a company key throws ArgumentException before any text is built.
            EntityMetadata meta = GetEntityMetadata(entityType);

            if (addWhereClause == WhereClauseTypes.Company && !meta.HasCompanyKeyProperty)
            {
                throw new ArgumentException($"E' stata richiesta una query di tipo {addWhereClause} per l'entity {entityType.Name} che non ha definita una proprietà chiave contrassegnata con IsCompanyField = true");
            }

            var sbColumns = new StringBuilder();
            var sbWhereClause = new StringBuilder();
            // The table name doubles as the alias, so columns are qualified as Table.Field and the
            // FROM clause reads "[Table] AS Table".
            var primaryKeyPropName = meta.TableName;

            foreach (var prop in meta.PrimaryKeyFields)
            {
                if (sbColumns.Length > 0)
                {
                    sbColumns.Append(',');
                }
                sbColumns.AppendFormat("{0}.{1}", primaryKeyPropName, prop.FieldName);

                // PrimaryKey puts every key field in the condition. Company puts in only the key
                // field whose property is the company key, so that property is matched only if it
                // is one of the primary key fields. Parameters are created only for fields that
                // enter the condition.
                if (addWhereClause == WhereClauseTypes.PrimaryKey || (addWhereClause == WhereClauseTypes.Company && prop.PropertyInfo == meta.CompanyKeyProperty))
                {
                    if (sbWhereClause.Length > 0)
                    {
                        sbWhereClause.Append(" AND ");
                    }
                    sbWhereClause.AppendFormat("{1}.{0} = @{0}", prop.FieldName, primaryKeyPropName);

                    if (command != null)
                    {
                        var parameter = command.AddParameter(prop.FieldName, prop.PropertyInfo.PropertyType.ToDbType());
                        parameter.Direction = ParameterDirection.Input;
                    }
                }
            }

            // Non-key fields follow the key fields, so the columns come out keys first, then the
            // rest in metadata order.
            foreach (var prop in meta.Fields)
            {
                if (sbColumns.Length > 0)
                {
                    sbColumns.Append(',');
                }
                sbColumns.AppendFormat("{0}.{1}", primaryKeyPropName, prop.FieldName);
            }

            string commandText = "";
            // In PrimaryKey mode, key Id and field Name give "SELECT Customer.Id,Customer.Name
            // FROM [Customer] AS Customer WHERE Customer.Id = @Id". Any other enum value leaves
            // commandText empty.
            switch (addWhereClause)
            {
                case WhereClauseTypes.None:
                    commandText = string.Format(
                       "SELECT {0} FROM [{1}] AS {2}", sbColumns.ToString(), meta.TableName, primaryKeyPropName);
                    break;
                case WhereClauseTypes.PrimaryKey:
                case WhereClauseTypes.Company:
                    commandText = string.Format(
                       "SELECT {0} FROM [{1}] AS {2} WHERE {3}", sbColumns.ToString(), meta.TableName, primaryKeyPropName, sbWhereClause.ToString());
                    break;
            }

            if (command != null)
                command.CommandText = commandText;

            return commandText;
        }

        public DbCommand GetUpdateCommand(ILocalStorage storage, Type type)
        {
            var command = storage.CreateCommand();
            var meta = this.GetEntityMetadata(type);

            var sbAssignments = new StringBuilder();
            var sbPKWhere = new StringBuilder();
            foreach (var prop in meta.PrimaryKeyFields)
            {
                if (sbAssignments.Length > 0)
                {
                    sbAssignments.Append(',');
                    // Both builders gain text together in this loop, so checking sbAssignments is
                    // enough to join the WHERE parts with AND.
                    sbPKWhere.Append(" AND ");
                }
                sbAssignments.AppendFormat("{0} = @{0}", prop.FieldName);
                sbPKWhere.AppendFormat("{0} = @Original_{0}", prop.FieldName);
                var parameter = command.AddParameter(prop.FieldName, prop.PropertyInfo.PropertyType.ToDbType());
                parameter.Direction = ParameterDirection.Input;

                var parameterOriginal = command.AddParameter(string.Format("Original_{0}", prop.FieldName), prop.PropertyInfo.PropertyType.ToDbType());
                parameterOriginal.Direction = ParameterDirection.Input;
            }

            foreach (var prop in meta.Fields)
            {
                if (sbAssignments.Length > 0)
                {
                    sbAssignments.Append(',');
                }
                sbAssignments.AppendFormat("{0} = @{0}", prop.FieldName);
                var parameter = command.AddParameter(prop.FieldName, prop.PropertyInfo.PropertyType.ToDbType());
                parameter.Direction = ParameterDirection.Input;
            }

            command.CommandText = string.Format(
                "UPDATE [{0}] SET {1} WHERE {2}",
                meta.TableName, sbAssignments.ToString(), sbPKWhere.ToString());

            return command;
        }

        public DbCommand GetDeleteCommand(ILocalStorage storage, Type type)
        {
            var command = storage.CreateCommand();
            var meta = this.GetEntityMetadata(type);

            var sbWhere = new StringBuilder();
            foreach (var prop in meta.PrimaryKeyFields)
            {
                if (sbWhere.Length > 0)
                {
                    sbWhere.Append(" AND ");
                }
                sbWhere.AppendFormat("{0} = @{0}", prop.FieldName);
                var parameter = command.AddParameter(prop.FieldName, prop.PropertyInfo.PropertyType.ToDbType());
                parameter.Direction = ParameterDirection.Input;
            }

            command.CommandText = string.Format(
                "DELETE FROM [{0}] WHERE {1}",
                meta.TableName, sbWhere.ToString());

            return command;
        }

        /// <summary>
        /// Resolves metadata and hands off to the recursive overload. The result is a bare
        /// condition without the WHERE keyword, or an empty string.
        /// </summary>
        public string BuildWhere(ILocalStorage storage, Type type, Filter filter)
        {
            var meta = GetEntityMetadata(type);
            return BuildWhere(storage, meta, filter);
        }
        private string BuildWhere(ILocalStorage storage, EntityMetadata meta, Filter filter)
        {
            var sql = "";
            var subSql = "";
            // Children that yield an empty string are skipped, and an OrFilter or AndFilter with no
            // remaining conditions, or a NotFilter over an empty one, returns an empty string.
            if (filter is OrFilter)
            {
                // The group is wrapped in parentheses so it keeps its precedence when nested:
                // children "A = 1" and "B = 2" give "(A = 1 OR B = 2)".
                foreach (var currentFilter in ((OrFilter)filter).Filters)
                {
                    var childSql = BuildWhere(storage, meta, currentFilter);
                    if (childSql == "")
                    {
                        continue;
                    }
                    if (subSql != "")
                    {
                        subSql += " OR ";
                    }
                    subSql += childSql;
                }
                return subSql == "" ? "" : $"({subSql})";
            }
            if (filter is AndFilter)
            {
                foreach (var currentFilter in ((AndFilter)filter).Filters)
                {
                    var childSql = BuildWhere(storage, meta, currentFilter);
                    if (childSql == "")
                    {
                        continue;
                    }
                    if (subSql != "")
                    {
                        subSql += " AND ";
                    }
                    subSql += childSql;
                }
                return subSql == "" ? "" : $"({subSql})";
            }
            if (filter is NotFilter)
            {
                var notFilter = (NotFilter)filter;
                var innerSql = BuildWhere(storage, meta, notFilter.InnerFilter);
                // Leaf conditions carry no parentheses, so NOT over an equality gives "NOT Name =
                // ..." while NOT over a group gives "NOT (...)".
                return innerSql == "" ? "" : $"NOT {innerSql}";
            }

            if (filter is EqualsFilter)
            {
                var equalsFitler = (EqualsFilter)filter;
                // An unknown property has no field metadata and yields an empty string, which
                // drops the condition from the enclosing group. Conversions.ToSql writes the value
                // inline rather than as a parameter.
                var field = meta.GetFieldMetadata(equalsFitler.PropertyName);
                if (field != null)
                {
                    var valore = equalsFitler.Value;
                    sql = $"{field.FieldName} = {Conversions.ToSql(valore)}";
                }
                return sql;
            }

            if (filter is ContainsFilter)
            {
                var containsFilter = (ContainsFilter)filter;
                // A null or empty value yields no condition at all. Otherwise the value is wrapped
                // as %value% before ToSql renders it, so "ab" matches any value containing ab.
                if (containsFilter.Value != null && containsFilter.Value != "")
                {
                    var field = meta.GetFieldMetadata(containsFilter.PropertyName);
                    if (field != null)
                    {
                        var valore = containsFilter.Value;
                        sql = $"{field.FieldName} Like {Conversions.ToSql("%" + valore?.ToString() + "%")}";
                    }
                }
                return sql;
            }

            if (filter is StartsWithFilter)
            {
                var startsWithFilter = (StartsWithFilter)filter;
                if (startsWithFilter.Value != null && startsWithFilter.Value != "")
                {
                    var field = meta.GetFieldMetadata(startsWithFilter.PropertyName);
                    if (field != null)
                    {
                        var valore = startsWithFilter.Value;
                        // Only a trailing % is added, so "ab" matches values that begin with ab.
                        sql = $"{field.FieldName} Like {Conversions.ToSql(valore?.ToString() + "%")}";
                    }
                }
                return sql;
            }

            // Any other Filter subclass ends here. A null filter ends here too, because no type
            // test matches null, and it then fails on the GetType call.
            throw new NotSupportedException("Unsupported filter type: " + filter.GetType()?.ToString());
        }
    }
}
