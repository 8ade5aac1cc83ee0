/*
 * Generates the SQL text for INSERT, UPDATE and DELETE from an object's properties, and resolves a
 * property name from a lambda. IsSqlColumnProperty chooses the columns. Values are named @Column
 * and WHERE keys @Key plus the column name, the same names DbConnectionExtensions binds. UPDATE
 * and DELETE throw when no key column is found unless allowEmptyWhere is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LorleTec.Foundations
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Resolves () =&gt; Name on an instance to "Name". Rejects fields, static properties,
        /// properties without a getter, and properties whose declaring type the target does not
        /// derive from. A null target skips the type check.
        /// </summary>
        public static string GetPropertyNameFromExpression<T>(this object target, Expression<Func<T>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var memberExpression = GetMemberExpression(expression);

            if (memberExpression == null)
                throw new ArgumentException(@"Wrong expression: memberExpression not found", expression.ToString());

            if (!(memberExpression.Member is PropertyInfo property))
                throw new ArgumentException(@"Wrong expression: member is not a property", expression.ToString());

            if (property.DeclaringType == null)
                throw new ArgumentException(@"Wrong expression: declaring type is null", expression.ToString());

            if (target != null && !property.DeclaringType.GetTypeInfo().IsAssignableFrom(target.GetType().GetTypeInfo()))
                throw new ArgumentException(@"Wrong expression: declaring type is not compatible with target type", expression.ToString());

            if (property.GetMethod == null)
                throw new ArgumentException(@"Wrong expression: no property get accessor", expression.ToString());

            if (property.GetMethod.IsStatic)
                throw new ArgumentException(@"Wrong expression: property is static", expression.ToString());

            return property.Name;
        }

        private static MemberExpression GetMemberExpression<T>(Expression<Func<T>> expression)
        {
            // A Convert node appears when the property's type differs from T, as with an int
            // property read through Func<object>.
            if (expression.Body is UnaryExpression unaryExpression)
            {
                var memberExpression = unaryExpression.Operand as MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException(@"Wrong unary expression", expression.ToString());
                }
                return memberExpression;
            }
            return expression.Body as MemberExpression;
        }

        /// <summary>
        /// A delegate field rather than a method, imported with using static by
        /// DbConnectionExtensions. A custom predicate replaces the default rule rather than adding
        /// to it. The default keeps every property with a public instance getter, with or without a
        /// setter, so read-only computed properties also become columns.
        /// </summary>
        public static readonly Func<PropertyInfo, Func<PropertyInfo, bool>, bool> IsSqlColumnProperty = (prop, customLogic) =>
        {
            bool rc = false;
            if (customLogic != null)
                rc = customLogic(prop);
            else
            {
                rc = prop.CanRead &&
                        prop.GetMethod != null &&
                        prop.GetMethod.IsPublic &&
                        !prop.GetMethod.IsStatic;
            }
            return rc;
        };



        public static string GetInsertSql(this object entity, string tableName = null, Func<PropertyInfo, bool> isColumnProperty = null)
        {
            // Only null falls back to the type name; an empty string is kept.
            if (tableName == null)
                tableName = entity.GetType().Name;
            return GetInsertSql(entity.GetType().GetRuntimeProperties().Where(prop => IsSqlColumnProperty(prop, isColumnProperty)).ToList(), tableName);
        }

        public static string GetUpdateSql(this object entity, object where, string tableName = null, Func<PropertyInfo, bool> isColumnProperty = null, Func<PropertyInfo, bool> isKeyColumnProperty = null, bool allowEmptyWhere = false)
        {
            if (tableName == null)
                tableName = entity.GetType().Name;
            var properties = entity.GetType().GetRuntimeProperties().Where(prop => IsSqlColumnProperty(prop, isColumnProperty)).ToList();
            var keyProperties = where.GetType().GetRuntimeProperties().Where(prop => IsSqlColumnProperty(prop, isKeyColumnProperty)).ToList();
            return GetUpdateSql(properties, keyProperties, tableName, allowEmptyWhere);
        }

        public static string GetDeleteSql(this object where, string tableName = null, Func<PropertyInfo, bool> isKeyColumnProperty = null, string keyParameterNamePrefix = "Key", bool allowEmptyWhere = false)
        {
            if (tableName == null)
                tableName = where.GetType().Name;
            var keyProperties = where.GetType().GetRuntimeProperties().Where(prop => IsSqlColumnProperty(prop, isKeyColumnProperty)).ToList();
            // The prefix must match the one used for the parameters; DbConnectionExtensions binds
            // Key.
            var sql = GetWhereSql(keyProperties, keyParameterNamePrefix);
            if (string.IsNullOrEmpty(sql))
            {
                if (!allowEmptyWhere)
                    throw new ArgumentException("DELETE senza clausola where, per eliminare l'errore impostare l'argomento allowEmptyWhere a true");
            }
            else
                sql = " WHERE " + sql;
            return "DELETE FROM " + tableName + sql + ";";
        }

        internal static string GetUpdateSql(IEnumerable<PropertyInfo> properties, IEnumerable<PropertyInfo> keyProperties, string tableName, bool allowEmptyWhere = false)
        {
            string column = "";
            string key = GetWhereSql(keyProperties);
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (column != "")
                    column += ", ";
                column += propertyInfo.Name + " = @" + propertyInfo.Name;
            }

            if (string.IsNullOrEmpty(key))
            {
                if (!allowEmptyWhere)
                    throw new ArgumentException("UPDATE senza clausola where, per eliminare l'errore impostare l'argomento allowEmptyWhere a true");
            }
            else
                key = " WHERE " + key;

            return "UPDATE " + tableName + " SET " + column + key + ";";
        }

        internal static string GetInsertSql(IEnumerable<PropertyInfo> properties, string tableName)
        {
            string column = "";
            string parameters = "";
            bool first = true;
            foreach (var propertyInfo in properties)
            {
                if (!first)
                {
                    column += ", ";
                    parameters += ", ";
                }
                else
                    first = false;
                column += propertyInfo.Name;
                parameters += "@" + propertyInfo.Name;
            }

            return "INSERT INTO " + tableName + " (" + column + ") VALUES (" + parameters + ");";
        }

        /// <summary>
        /// Keys are joined with AND using equality only. NULL = NULL is not true in SQL, so a null
        /// key value, sent as DBNull, matches no row.
        /// </summary>
        internal static string GetWhereSql(IEnumerable<PropertyInfo> properties, string parameterNamePrefix = "Key")
        {
            string value = "";
            bool first = true;
            foreach (var propertyInfo in properties)
            {
                if (!first)
                    value += " AND ";
                else
                    first = false;
                value += propertyInfo.Name + " = @" + parameterNamePrefix + propertyInfo.Name;
            }

            return value;
        }
    }

}
