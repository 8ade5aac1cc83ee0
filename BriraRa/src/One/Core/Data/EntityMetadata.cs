using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace One.Core.Data
{
    /// <summary>
    /// The mapping of an entity type to its table, read from its attributes: [ModelInfo] names the
    /// table, [KeyProperty] and the [KeyProperty] properties of a [CompositeKeyProperty] key object
    /// are the primary key, [DataProperty] the other columns. One instance is kept per type, and
    /// all are dropped when CurrentSchemaRevision changes, because the mapped columns depend on it.
    /// </summary>
    public class EntityMetadata
    {
        private static readonly ConcurrentDictionary<Type, EntityMetadata> cache = new ConcurrentDictionary<Type, EntityMetadata>();
        private static int currentSchemaRevision = int.MaxValue;

        /// <summary>
        /// The schema version of the local database. A [DataProperty] with a higher
        /// FromSchemaVersion is not mapped. Until it is set every property is mapped.
        /// </summary>
        public static int CurrentSchemaRevision
        {
            get { return currentSchemaRevision; }
            set
            {
                if (currentSchemaRevision != value)
                {
                    currentSchemaRevision = value;
                    cache.Clear();
                }
            }
        }

        public static EntityMetadata GetMetadata(Type entityType)
        {
            return cache.GetOrAdd(entityType, type => new EntityMetadata(type));
        }

        public Type EntityType { get; private set; }
        public string TableName { get; set; }
        public List<FieldMetadata> PrimaryKeyFields { get; private set; } = new List<FieldMetadata>();
        public List<FieldMetadata> Fields { get; private set; } = new List<FieldMetadata>();
        public PropertyInfo CompositeKeyProperty { get; set; }
        public PropertyInfo CompanyKeyProperty { get; set; }

        public bool HasCompanyKeyProperty
        {
            get { return CompanyKeyProperty != null; }
        }

        private EntityMetadata(Type entityType)
        {
            EntityType = entityType;
            var modelInfo = entityType.GetCustomAttribute<ModelInfoAttribute>(true);
            TableName = string.IsNullOrEmpty(modelInfo?.TableName) ? entityType.Name : modelInfo.TableName;

            foreach (var property in GetProperties(entityType))
            {
                var attributes = Attribute.GetCustomAttributes(property, typeof(DataPropertyAttribute), true);
                if (attributes.OfType<CompositeKeyPropertyAttribute>().Any())
                {
                    CompositeKeyProperty = property;
                    foreach (var keyProperty in GetProperties(property.PropertyType))
                    {
                        var keyAttribute = Attribute.GetCustomAttributes(keyProperty, typeof(KeyPropertyAttribute), true).FirstOrDefault();
                        if (keyAttribute != null)
                            AddKeyField(keyProperty, (KeyPropertyAttribute)keyAttribute);
                    }
                }
                else if (attributes.OfType<KeyPropertyAttribute>().FirstOrDefault() is KeyPropertyAttribute key)
                {
                    AddKeyField(property, key);
                }
                else if (attributes.FirstOrDefault() is DataPropertyAttribute data && CurrentSchemaRevision >= data.FromSchemaVersion)
                {
                    Fields.Add(new FieldMetadata { FieldName = data.FieldName ?? property.Name, PropertyInfo = property });
                    if (data.IsCompanyField)
                        CompanyKeyProperty = property;
                }
            }
        }

        private void AddKeyField(PropertyInfo property, KeyPropertyAttribute attribute)
        {
            PrimaryKeyFields.Add(new FieldMetadata { FieldName = attribute.FieldName ?? property.Name, PropertyInfo = property });
            if (attribute.IsCompanyField)
                CompanyKeyProperty = property;
        }

        /// <summary>
        /// Public properties, one per name (the most derived), each as its declaring type sees it
        /// so that a private setter of a base class can still be called.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .Select(p => p.DeclaringType.GetProperties(declared).First(d => d.Name == p.Name));
        }

        public FieldMetadata GetFieldMetadata(string propertyName)
        {
            return Fields.FirstOrDefault(f => f.PropertyInfo.Name == propertyName)
                ?? PrimaryKeyFields.FirstOrDefault(f => f.PropertyInfo.Name == propertyName);
        }

        public bool IsDataProperty(string propertyName)
        {
            return Fields.Any(f => f.PropertyInfo.Name == propertyName);
        }

        /// <summary>
        /// The reader's column of each key field, then of each data field, found by name ignoring
        /// case; -1 where the reader has no such column.
        /// </summary>
        public int[] GetOrdinals(IDataRecord record)
        {
            var columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < record.FieldCount; i++)
                columns.TryAdd(record.GetName(i), i);

            return PrimaryKeyFields.Concat(Fields)
                .Select(f => columns.TryGetValue(f.FieldName, out int ordinal) ? ordinal : -1)
                .ToArray();
        }

        /// <summary>
        /// Copies the current row into the entity: key values into its key object (made if
        /// missing), data values into its properties. The entity then exists.
        /// </summary>
        public void LoadProperties(object entity, IDataReader reader, int[] ordinals)
        {
            if (ordinals == null)
                ordinals = GetOrdinals(reader);

            object keyTarget = entity;
            if (CompositeKeyProperty != null)
            {
                keyTarget = CompositeKeyProperty.GetValue(entity);
                if (keyTarget == null)
                {
                    keyTarget = Activator.CreateInstance(CompositeKeyProperty.PropertyType, true);
                    CompositeKeyProperty.SetValue(entity, keyTarget);
                }
            }

            int index = 0;
            foreach (var field in PrimaryKeyFields)
                LoadField(keyTarget, field, reader, ordinals[index++]);
            foreach (var field in Fields)
                LoadField(entity, field, reader, ordinals[index++]);

            if (entity is Entity loaded)
                loaded.Exists = true;
        }

        private static void LoadField(object target, FieldMetadata field, IDataReader reader, int ordinal)
        {
            if (ordinal >= 0)
                field.SetValue(target, ConvertValue(field, reader.GetValue(ordinal)));
        }

        public void LoadEntity(ILocalStorage storage, Entity entity, IDataReader reader, LoadEntityContext context)
        {
            entity.BindTo(storage);
            entity.BeginInit();
            try
            {
                LoadProperties(entity, reader, context?.Ordinals);
            }
            finally
            {
                entity.EndInit();
            }
        }

        /// <summary>
        /// Converts a value read from the database to the field's type. SQLite gives back only
        /// long, double, string and byte[], so narrower numbers, booleans, decimals, dates and
        /// Guids are converted here. DBNull gives "" for strings, null for nullable types and the
        /// default value for the others.
        /// </summary>
        public static object ConvertValue(FieldMetadata field, object value)
        {
            return ConvertValue(field.PropertyInfo.PropertyType, value);
        }

        private static object ConvertValue(Type type, object value)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value == DBNull.Value)
            {
                if (type == typeof(string))
                    return string.Empty;
                return underlying == null && type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            var target = underlying ?? type;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return Enum.ToObject(target, ConvertValue(Enum.GetUnderlyingType(target), value));
            if (target == typeof(string))
                return value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is string text && text.Length == 0)
                return Activator.CreateInstance(target);
            if (target == typeof(Guid))
                return value is byte[] guid ? new Guid(guid) : Guid.Parse(value.ToString());
            if (target == typeof(DateTime) && value is string date)
                return DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
            if (target == typeof(bool) && value is string flag)
                return flag == "1" || string.Equals(flag, "true", StringComparison.OrdinalIgnoreCase);
            if (target == typeof(TimeSpan))
                return value is string time ? TimeSpan.Parse(time, CultureInfo.InvariantCulture) : new TimeSpan(Convert.ToInt64(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
