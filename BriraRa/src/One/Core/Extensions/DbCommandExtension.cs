/*
 * Adds typed parameters to ADO.NET commands and reads scalar results. The short AddParameter
 * overloads fill in defaults (size 0, Input direction) and pass to the two full overloads, which
 * build the parameter with CreateParameter and then append it to the command's Parameters
 * collection. The IDbCommand overloads cast to DbCommand and reuse the same paths.
 * SetParameterValue finds an existing parameter by name, so it must come after the matching
 * AddParameter call.
 */
using System.Data;
using System.Data.Common;

namespace One.Core.Extensions
{
    public static class DbCommandExtension
    {
        /// <summary>
        /// Builds a parameter without adding it to the command. Source column settings apply only
        /// when a column name is given, and Size only when it is positive, so 0 keeps the
        /// provider's default.
        /// </summary>
        public static DbParameter CreateParameter(this DbCommand command, string parameterName, DbType parameterType, int size, ParameterDirection parameterDirection, string sourceColumn, DataRowVersion sourceVersion, bool nullable)
        {
            // This calls the provider's own DbCommand.CreateParameter instance method, not this
            // extension, because instance methods take precedence over extension methods with a
            // matching signature.
            var parameter = command.CreateParameter();
            parameter.DbType = parameterType;
            parameter.ParameterName = parameterName;
            parameter.Direction = parameterDirection;

            if (!string.IsNullOrEmpty(sourceColumn))
            {
                parameter.SourceColumn = sourceColumn;
                parameter.SourceVersion = sourceVersion;
                parameter.SourceColumnNullMapping = nullable;
            }

            // A negative size is ignored in the same way as 0.
            if (size > 0)
                parameter.Size = size;

            return parameter;
        }


        public static DbParameter AddParameter(this DbCommand command, string parameterName, DbType parameterType)
        {
            // Size 0 means CreateParameter leaves the provider's default size in place.
            return AddParameter(command, parameterName, parameterType, 0, ParameterDirection.Input);
        }

        /// <summary>
        /// DbType.Object is the default type when none is given.
        /// </summary>
        public static DbParameter AddParameter(this DbCommand command, string parameterName, object parameterValue, DbType parameterType = DbType.Object)
        {
            // The parameter is already in the command's collection when its value is set; with the
            // default DbType.Object the provider works out the type from the value.
            var parameter = AddParameter(command, parameterName, parameterType, 0, ParameterDirection.Input);
            parameter.Value = parameterValue;
            return parameter;
        }

        public static DbParameter AddParameter(this DbCommand command, string parameterName, DbType parameterType, ParameterDirection parameterDirection)
        {
            return AddParameter(command, parameterName, parameterType, 0, parameterDirection);
        }

        public static DbParameter AddParameter(this DbCommand command, string parameterName, DbType parameterType, int size)
        {
            return AddParameter(command, parameterName, parameterType, size, ParameterDirection.Input);
        }

        public static DbParameter AddParameter(this DbCommand command, string parameterName, DbType parameterType, int size, ParameterDirection parameterDirection)
        {
            // Passing a null source column makes CreateParameter skip all source column settings,
            // so the DataRowVersion.Default and false arguments have no effect.
            var param = command.CreateParameter(parameterName, parameterType, size, parameterDirection, null, DataRowVersion.Default, false);
            command.Parameters.Add(param);
            return param;
        }

        public static DbParameter AddParameter(this DbCommand command, string parameterName, DbType parameterType, int size, ParameterDirection parameterDirection, string sourceColumn, DataRowVersion sourceVersion, bool nullable)
        {
            var param = command.CreateParameter(parameterName, parameterType, size, parameterDirection, sourceColumn, sourceVersion, nullable);
            command.Parameters.Add(param);
            return param;
        }

        public static DbCommand SetParameterValue(this DbCommand command, string parameterName, object value)
        {
            // Throws if no parameter with this name was added.
            command.Parameters[parameterName].Value = value;
            // Returning the command lets several SetParameterValue calls be chained.
            return command;
        }

        public static DbParameter AddParameter(this IDbCommand command, string parameterName, DbType parameterType)
        {
            // The cast throws InvalidCastException if the command does not derive from DbCommand.
            return AddParameter((DbCommand)command, parameterName, parameterType);
        }

        public static DbParameter AddParameter(this IDbCommand command, string parameterName, DbType parameterType, int size)
        {
            return AddParameter((DbCommand)command, parameterName, parameterType, size);
        }

        public static DbCommand SetParameterValue(this IDbCommand command, string parameterName, object value)
        {
            return SetParameterValue((DbCommand)command, parameterName, value);
        }

        /// <summary>
        /// Both null and DBNull give default(T), so a missing row and a database NULL both give 0
        /// for an int. ChangeType may throw for values that cannot convert.
        /// </summary>
        public static T ExecuteScalar<T>(this DbCommand command)
        {
            object result = command.ExecuteScalar();
            // ChangeType runs before the unboxing cast, so a value boxed as another numeric type
            // still converts. For example, a long 3 read with T as int becomes int 3, where
            // casting the boxed long straight to int would throw.
            return (T)(result != null && result != System.DBNull.Value ? System.Convert.ChangeType(result, typeof(T)) : default(T));
        }
    }
}
