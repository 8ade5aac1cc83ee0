/*
 * Loads entities of one type from local storage, either every row or the rows that a lambda
 * selects. SqlTranslator walks the lambda's expression tree recursively and writes the WHERE
 * condition, adding each value to a list that Read hands to CreateCommand as parameters. Read
 * appends the condition to the SELECT text from the QueryBuilder and loads each row through
 * EntityMetadata.LoadEntity. The row callback uses the context that the second callback creates
 * from the reader, so ExecuteReader must call that one before the first row. Results are read into
 * a list, so each enumeration runs a new query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using LorleTec.Core;

namespace One.Core.Data
{
    /// <summary>
    /// The rows of an entity's table. Enumerating reads them all; Where reads the rows that match a
    /// condition, which is turned into SQL (see ToSql) with its values bound as parameters, and run by the database.
    /// </summary>
    public class QueryableEntity<TEntity> : IEnumerable<TEntity> where TEntity : Entity
    {
        private readonly ILocalStorage storage;
        /// <summary>
        /// Supplies both the SELECT text and the metadata that maps property names to columns.
        /// </summary>
        private readonly QueryBuilder queryBuilder;

        public QueryableEntity(ILocalStorage storage, QueryBuilder queryBuilder)
        {
            this.storage = storage;
            this.queryBuilder = queryBuilder;
        }

        public IEnumerable<TEntity> Where(Expression<Func<TEntity, bool>> predicate)
        {
            // ToSql fills this list as it writes @p0, @p1 and so on, before it is copied into the
            // array of command parameters.
            var values = new List<object>();
            return Read(ToSql(predicate, values), values.ToArray());
        }

        /// <summary>
        /// The condition as SQL text: columns are written Table.Column, values as literals (or, given a
        /// list of values, as its parameters @p0, @p1, ... as ILocalStorage.CreateCommand names them),
        /// Contains/StartsWith/EndsWith as LIKE, comparisons with null as IS [NOT] NULL and the
        /// constants true/false as 1=1/1=0. Parts that do not use the entity are evaluated first.
        /// </summary>
        public string ToSql(Expression<Func<TEntity, bool>> predicate, List<object> values = null)
        {
            // Only member accesses on this parameter become columns. Any part that does not touch
            // it, such as a captured variable, is computed as a value.
            return new SqlTranslator(queryBuilder.GetEntityMetadata(typeof(TEntity)), predicate.Parameters[0], values).Condition(predicate.Body);
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            // No condition, so every row of the table is read before the first entity is returned.
            return Read(null).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private List<TEntity> Read(string where, params object[] values)
        {
            var sql = queryBuilder.GetSelectCommandText(typeof(TEntity), WhereClauseTypes.None);
            // An empty or null condition leaves the plain SELECT.
            if (!string.IsNullOrEmpty(where))
                sql += " WHERE " + where;

            var entities = new List<TEntity>();
            // Set once from the reader, so the column ordinals are worked out per query rather
            // than per row.
            LoadEntityContext context = null;
            using (var command = storage.CreateCommand(sql, values))
            {
                storage.ExecuteReader(command,
                    reader =>
                    {
                        // The true argument allows a non-public parameterless constructor.
                        var entity = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
                        context.Metadata.LoadEntity(storage, entity, reader, context);
                        entities.Add(entity);
                    },
                    reader => context = new LoadEntityContext(typeof(TEntity), reader));
            }
            return entities;
        }

        private class SqlTranslator
        {
            private readonly EntityMetadata meta;
            private readonly ParameterExpression parameter;
            private readonly List<object> values;

            public SqlTranslator(EntityMetadata meta, ParameterExpression parameter, List<object> values)
            {
                this.meta = meta;
                this.parameter = parameter;
                this.values = values;
            }

            /// <summary>
            /// Recursive. AndAlso and OrElse are parenthesised, so x.A || x.B &amp;&amp; x.C gives
            /// (T.A = 1 OR (T.B = 1 AND T.C = 1)) and keeps its precedence.
            /// </summary>
            public string Condition(Expression expression)
            {
                switch (expression.NodeType)
                {
                    case ExpressionType.AndAlso:
                    case ExpressionType.OrElse:
                        var binary = (BinaryExpression)expression;
                        return string.Format("({0} {1} {2})", Condition(binary.Left),
                            expression.NodeType == ExpressionType.AndAlso ? "AND" : "OR", Condition(binary.Right));
                    case ExpressionType.Not:
                        return string.Format("NOT ({0})", Condition(((UnaryExpression)expression).Operand));
                    case ExpressionType.Equal:
                    case ExpressionType.NotEqual:
                    case ExpressionType.LessThan:
                    case ExpressionType.LessThanOrEqual:
                    case ExpressionType.GreaterThan:
                    case ExpressionType.GreaterThanOrEqual:
                        return Comparison((BinaryExpression)expression);
                }

                // A subexpression free of the entity, such as a captured bool or the true from
                // PredicateBuilder.True, is run now and becomes a constant condition.
                if (!UsesParameter(expression))
                    return (bool)Evaluate(expression) ? "1=1" : "1=0";

                // Only one-argument string methods called on a column are handled. The argument is
                // evaluated, so it must not use the entity, and its characters go into the LIKE
                // pattern unchanged.
                if (expression is MethodCallExpression call && call.Method.DeclaringType == typeof(string) && call.Arguments.Count == 1)
                {
                    var text = Convert.ToString(Evaluate(call.Arguments[0]));
                    // Another method name, such as Equals(string), falls through to Column, which
                    // rejects the call with NotSupportedException.
                    switch (call.Method.Name)
                    {
                        // Contains("ab") gives Table.Col LIKE @p0 with @p0 = "%ab%" when values
                        // are bound, or an inline literal otherwise.
                        case "Contains": return Like(call.Object, "%" + text + "%");
                        case "StartsWith": return Like(call.Object, text + "%");
                        case "EndsWith": return Like(call.Object, "%" + text);
                    }
                }

                // A boolean column used as a condition by itself.
                return Column(expression) + " = 1";
            }

            private string Like(Expression column, string pattern)
            {
                return string.Format("{0} LIKE {1}", Column(column), Value(pattern));
            }

            private string Comparison(BinaryExpression binary)
            {
                var left = Operand(binary.Left);
                var right = Operand(binary.Right);
                // Null may be on either side, so x.Name == null and null == x.Name both give
                // Table.Name IS NULL. The check relies on Value writing null through
                // Conversions.ToSql rather than binding it. Other operators with null fall through
                // to the plain form.
                if (right == "NULL" || left == "NULL")
                {
                    var column = right == "NULL" ? left : right;
                    if (binary.NodeType == ExpressionType.Equal)
                        return column + " IS NULL";
                    if (binary.NodeType == ExpressionType.NotEqual)
                        return column + " IS NOT NULL";
                }

                string op;
                switch (binary.NodeType)
                {
                    case ExpressionType.Equal: op = "="; break;
                    case ExpressionType.NotEqual: op = "<>"; break;
                    case ExpressionType.LessThan: op = "<"; break;
                    case ExpressionType.LessThanOrEqual: op = "<="; break;
                    case ExpressionType.GreaterThan: op = ">"; break;
                    // Condition sends only the six comparison kinds here, so the default is
                    // GreaterThanOrEqual.
                    default: op = ">="; break;
                }
                return string.Format("{0} {1} {2}", left, op, right);
            }

            private string Operand(Expression expression)
            {
                // A side that touches the entity must be a plain column. Any other side is
                // computed in C# and sent as a value.
                if (UsesParameter(expression))
                    return Column(expression);

                var value = Evaluate(expression);
                // Enums are sent as their underlying number: a member whose value is 2 in an
                // int-based enum becomes the int 2.
                if (value is Enum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                return Value(value);
            }

            /// <summary>A value as a literal, or as the next parameter where the values are bound.</summary>
            private string Value(object value)
            {
                // Without a list, every value is written inline. Null is never bound, which keeps
                // the IS NULL handling in Comparison working.
                if (values == null || value == null)
                    return Conversions.ToSql(value, "NULL", false);
                values.Add(value);
                // Names follow the list position: the first value bound is @p0, the second @p1.
                return "@p" + (values.Count - 1);
            }

            /// <summary>
            /// x.Prop for a column of the entity, x.Key.Prop for a column of its composite key.
            /// </summary>
            private string Column(Expression expression)
            {
                // Strips the casts the compiler adds, for example when an int? column is compared
                // with an int or an enum with a constant, so the member underneath is found.
                while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
                    expression = ((UnaryExpression)expression).Operand;

                FieldMetadata field = null;
                if (expression is MemberExpression member)
                {
                    // Direct members map to data fields, and to key fields only when the key is
                    // not a separate object. The fields of a composite key are reached only as
                    // x.Key.Prop.
                    if (member.Expression == parameter)
                        field = meta.Fields.Find(f => f.PropertyInfo.Name == member.Member.Name)
                            ?? (meta.CompositeKeyProperty == null ? meta.PrimaryKeyFields.Find(f => f.PropertyInfo.Name == member.Member.Name) : null);
                    else if (member.Expression is MemberExpression key && key.Expression == parameter
                        && meta.CompositeKeyProperty != null && key.Member.Name == meta.CompositeKeyProperty.Name)
                        field = meta.PrimaryKeyFields.Find(f => f.PropertyInfo.Name == member.Member.Name);
                }

                // Anything else, such as arithmetic on a column, a method call or an unmapped
                // property, has no column to write.
                if (field == null)
                    throw new NotSupportedException(string.Format("Espressione non supportata nella query su {0}: {1}", meta.TableName, expression));
                // Uses the mapped FieldName, which may differ from the property name.
                return meta.TableName + "." + field.FieldName;
            }

            private bool UsesParameter(Expression expression)
            {
                // A new visitor walks the whole subtree on each call, so nested conditions are
                // scanned once per level.
                var finder = new ParameterFinder(parameter);
                finder.Visit(expression);
                return finder.Found;
            }

            private static object Evaluate(Expression expression)
            {
                // Constants are read directly. Anything else is compiled and run, so captured
                // variables and method calls give their current values.
                if (expression is ConstantExpression constant)
                    return constant.Value;
                return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
            }
        }

        private class ParameterFinder : ExpressionVisitor
        {
            private readonly ParameterExpression parameter;

            public bool Found { get; private set; }

            public ParameterFinder(ParameterExpression parameter)
            {
                this.parameter = parameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Visiting goes on after a match, and Found only ever turns from false to true.
                Found |= node == parameter;
                return node;
            }
        }
    }
}
