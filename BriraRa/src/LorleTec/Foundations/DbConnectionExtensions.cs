/*
 * Builds and runs parameterized SQL commands on a DbConnection from plain objects, where each
 * chosen property becomes a column or key and also a parameter. The Create*Command methods pick
 * properties through IsSqlColumnProperty, take the SQL text from ObjectExtensions and let
 * CreateAndSetParameters add one parameter per property. Text and parameters line up only when
 * both use the same property list and the same prefix: none for values, Key for WHERE keys.
 * Insert, Update, Delete and the Execute* wrappers build such a command, attach the optional
 * transaction, run it and dispose it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using static LorleTec.Foundations.ObjectExtensions;

namespace LorleTec.Foundations
{
    public static class DbConnectionExtensions
    {
        public static int Insert(this DbConnection connection, object entity, string tableName = null, Func<PropertyInfo, bool> isSqlColumnProperty = null, DbTransaction transaction = null)
        {
            using (var command = CreateInsertCommand(connection, entity, tableName, isSqlColumnProperty))
            {
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// where supplies the WHERE values; no key predicate is passed on, so its properties are
        /// picked by the default rule, while isSqlColumnProperty only picks the SET columns.
        /// </summary>
        public static int Update(this DbConnection connection, object entity, object where, string tableName = null, Func<PropertyInfo, bool> isSqlColumnProperty = null, DbTransaction transaction = null)
        {
            using (var command = CreateUpdateCommand(connection, entity, @where, tableName, isSqlColumnProperty))
            {
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The entity itself is the key object, because isSqlColumnProperty is passed as the key
        /// rule; every property it selects becomes an equality test, so an entity with Id and Name
        /// deletes only rows matching both.
        /// </summary>
        public static int Delete(this DbConnection connection, object entity, string tableName = null, Func<PropertyInfo, bool> isSqlColumnProperty = null, DbTransaction transaction = null)
        {
            using (var command = CreateDeleteCommand(connection, entity, tableName, isSqlColumnProperty))
            {
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        public static DbCommand CreateInsertCommand(this DbConnection connection, object entity, string tableName = null, Func<PropertyInfo, bool> isSqlColumnProperty = null)
        {
            var entityType = entity.GetType();
            // GetRuntimeProperties also returns inherited and non-public properties; the predicate
            // decides which of them become columns.
            var properties = entityType.GetRuntimeProperties().Where(p => IsSqlColumnProperty(p, isSqlColumnProperty)).ToList();
            // A null or empty name falls back to the runtime type name, so a Customer object
            // writes to table Customer.
            if (string.IsNullOrEmpty(tableName))
                tableName = entityType.Name;
            var sql = GetInsertSql(properties, tableName);
            return CreateCommand(connection, sql, entity, properties);
        }

        public static DbCommand CreateUpdateCommand(this DbConnection connection, object entity, object where, string tableName = null, Func<PropertyInfo, bool> isSqlColumnProperty = null, Func<PropertyInfo, bool> isSqlKeyColumnProperty = null)
        {
            var entityType = entity.GetType();
            var properties = entityType.GetRuntimeProperties().Where(p => IsSqlColumnProperty(p, isSqlColumnProperty)).ToList();
            // Key columns come from the where object's own type, which can be an anonymous object
            // such as new { Id = 5 }.
            var keyProperties = @where.GetType().GetRuntimeProperties().Where(p => IsSqlColumnProperty(p, isSqlKeyColumnProperty)).ToList();
            if (string.IsNullOrEmpty(tableName))
                tableName = entityType.Name;
            var sql = GetUpdateSql(properties, keyProperties, tableName);
            var command = CreateCommand(connection, sql, entity, properties);
            // Key values are added after the SET parameters with the Key prefix, so a column that
            // is both set and matched, like Id, binds as @Id and @KeyId with separate values.
            CreateAndSetParameters(command, where, keyProperties, "Key");
            return command;
        }

        public static DbCommand CreateDeleteCommand(this DbConnection connection, object where, string tableName = null, Func<PropertyInfo, bool> isSqlKeyColumnProperty = null)
        {
            var entityType = where.GetType();
            var properties = entityType.GetRuntimeProperties().Where(p => IsSqlColumnProperty(p, isSqlKeyColumnProperty)).ToList();
            if (string.IsNullOrEmpty(tableName))
                tableName = entityType.Name;
            // GetDeleteSql throws when it finds no key columns on where, so a DELETE without WHERE
            // is not built.
            var sql = ObjectExtensions.GetDeleteSql(where, tableName);
            // The Key prefix matches the @Key names GetDeleteSql writes.
            return CreateCommand(connection, sql, where, properties, "Key");
        }

        public static DbCommand CreateCommand(this DbConnection connection, string sql, object parameters = null, Func<PropertyInfo, bool> isSqlColumnProperty = null)
        {
            IEnumerable<PropertyInfo> properties;
            // With no parameter object the command gets no parameters, for SQL without @
            // placeholders.
            if (parameters == null)
            {
                properties = new List<PropertyInfo>();
            }
            else
            {
                properties = parameters.GetType().GetRuntimeProperties().Where(p => IsSqlColumnProperty(p, isSqlColumnProperty)).ToList();
            }
            return CreateCommand(connection, sql, parameters, properties);
        }

        internal static DbCommand CreateCommand(this DbConnection connection, string sql, object parameters, IEnumerable<PropertyInfo> properties, string parameterPrefix = "")
        {
            var command = connection.CreateCommand();
            command.CreateAndSetParameters(parameters, properties, parameterPrefix);
            command.CommandText = sql;
            return command;
        }

        internal static void CreateAndSetParameters(this DbCommand command, object parameters, IEnumerable<PropertyInfo> properties, string parameterPrefix)
        {
            foreach (var propertyInfo in properties)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + parameterPrefix + propertyInfo.Name;
                // A null property value becomes DBNull.Value, which is how ADO.NET parameters send
                // SQL NULL.
                parameter.Value = propertyInfo.GetValue(parameters) ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// The returned reader belongs to the caller, who must dispose it;
        /// CommandBehavior.CloseConnection also closes the connection when the reader closes.
        /// </summary>
        public static DbDataReader ExecuteReader(this DbConnection connection, string sql, object parameters = null, DbTransaction transaction = null, CommandBehavior commandBehavior = CommandBehavior.Default)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                command.Transaction = transaction;
                return command.ExecuteReader(commandBehavior);
            }
        }

        public static int ExecuteNonQuery(this DbConnection connection, string sql, object parameters = null, DbTransaction transaction = null)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                command.Transaction = transaction;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A DBNull result gives nullValue; a C# null result, meaning no rows, goes through the
        /// converter, or gives default(T) when there is none.
        /// </summary>
        public static T ExecuteScalar<T>(this DbConnection connection, string sql, object parameters = null, DbTransaction transaction = null, T nullValue = default(T), Func<object, T> valueConverter = null)
        {
            T value = default(T);
            using (var command = CreateCommand(connection, sql, parameters))
            {
                command.Transaction = transaction;
                var val = command.ExecuteScalar();
                if (val == DBNull.Value)
                {
                    value = nullValue;
                }
                else if (valueConverter != null)
                {
                    value = valueConverter(val);
                }
                else
                    value = val == null ? default(T) : (T)val;
            }

            return value;
        }
    }
}
