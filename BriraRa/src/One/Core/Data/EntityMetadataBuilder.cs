/*
 * Fluent builder that fills in one EntityMetadata: each call turns a lambda such as x => x.Code
 * into its PropertyInfo and records it as the composite key holder, a primary key field, or a data
 * field. Every method returns the same builder so calls can be chained. Instances are created only
 * inside this assembly, around metadata owned by the caller.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace One.Core.Data
{
    public class EntityMetadataBuilder<TEntity>
    {
        private readonly EntityMetadata meta;

        internal EntityMetadataBuilder(EntityMetadata meta)
        {
            this.meta = meta;
        }

        /// <summary>
        /// A value-type property used where object is expected arrives wrapped in a conversion,
        /// e.g. x =&gt; (object)x.Id, so the conversion is unwrapped to reach the member; any other
        /// body that is not a member access yields null.
        /// </summary>
        private static MemberExpression FindMemberExpression<TProperty>(Expression<Func<TEntity, TProperty>> expression)
        {
            if (expression.Body is UnaryExpression) 
            {
                if (!(((UnaryExpression) expression.Body).Operand is MemberExpression body))
                    throw new ArgumentException("Wrong unary expression", expression.ToString ());
                return body;
            }
            return expression.Body as MemberExpression;
        }

        public EntityMetadataBuilder<TEntity> CompositeKey<TProperty>(Expression<Func<TEntity, TProperty>> propertyExpression)
        {
            var memberExpression = FindMemberExpression(propertyExpression);
            if (!(memberExpression.Member is PropertyInfo propInfo))
                throw new ArgumentException("Wrong expression: member is not a property", propertyExpression.ToString());
            meta.CompositeKeyProperty = propInfo;

            return this;
        }

        /// <summary>
        /// Lets a caller mark a company key without naming the column, which then defaults to the
        /// property name.
        /// </summary>
        public EntityMetadataBuilder<TEntity> KeyProperty<TProperty>(Expression<Func<TEntity, TProperty>> propertyExpression, bool isCompanyField)
        {
            return KeyProperty(propertyExpression, null, isCompanyField);
        }

        public EntityMetadataBuilder<TEntity> KeyProperty<TProperty>(Expression<Func<TEntity, TProperty>> propertyExpression, string fieldName = null, bool isCompanyField = false)
        {
            var memberExpression = FindMemberExpression(propertyExpression);
            if (!(memberExpression.Member is PropertyInfo propInfo))
                throw new ArgumentException("Wrong expression: member is not a property", propertyExpression.ToString());

            // A missing column name defaults to the property name: for x => x.Code the field name
            // becomes "Code".
            if (fieldName == null)
                fieldName = propInfo.Name;

            // Only one company key may be registered through KeyProperty; a second one throws,
            // while a later DataProperty call with isCompanyField replaces it without this check.
            if (isCompanyField)
            {
                if (meta.CompanyKeyProperty != null)
                    throw new Exception(string.Format("E' possibile specificare solo una proprietà CompanyKey per il tipo {0}", typeof(TEntity).Name));

                meta.CompanyKeyProperty = propInfo;
            }

            // Key fields are not checked for duplicates and are added only to PrimaryKeyFields,
            // not to Fields.
            meta.PrimaryKeyFields.Add(new FieldMetadata { FieldName = fieldName, PropertyInfo = propInfo });
            return this;
        }

        public EntityMetadataBuilder<TEntity> DataProperty<TProperty>(Expression<Func<TEntity, TProperty>> propertyExpression, string fieldName = null, int fromSchemaVersion = -1, bool isCompanyField = false)
        {
            var memberExpression = FindMemberExpression(propertyExpression);
            if (!(memberExpression.Member is PropertyInfo propInfo))
                throw new ArgumentException("Wrong expression: member is not a property", propertyExpression.ToString());
            // Properties introduced after the current schema revision are left out: with
            // fromSchemaVersion 5 and revision 4 nothing is registered, while the default of -1
            // registers the property whenever the revision is at least -1.
            if (EntityMetadata.CurrentSchemaRevision >= fromSchemaVersion)
            {
                if (fieldName == null)
                    fieldName = propInfo.Name;

                // The duplicate check ignores case and looks only at Fields: registering "Name"
                // and then "NAME" throws.
                if (meta.Fields.FirstOrDefault(field => string.Compare(field.FieldName, fieldName, true) == 0) != null)
                    throw new ArgumentException(string.Format("la proprieta' {0} dell'entity {1} e' stata definita piu' volte", fieldName, meta.EntityType.Name));

                meta.Fields.Add(new FieldMetadata
                {
                    FieldName = fieldName,
                    PropertyInfo = propInfo
                });

                if (isCompanyField)
                    meta.CompanyKeyProperty = propInfo;
            }
            // The builder is returned even when the property was skipped, so a chain of calls
            // keeps working.
            return this;
        }
    }
}
