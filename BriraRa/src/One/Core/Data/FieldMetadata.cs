using System;
using System.Linq.Expressions;
using System.Reflection;

namespace One.Core.Data
{
    /// <summary>
    /// One mapped column: its name and the property that holds its value. Values are written
    /// through a setter made once per field by PropertySetOptimizerFactory.
    /// </summary>
    public class FieldMetadata
    {
        /// <summary>
        /// Calls the property's setter through reflection.
        /// </summary>
        public static readonly Func<PropertyInfo, Action<object, object>> PropertyCallAdapterFactory =
            propertyInfo => (target, value) => propertyInfo.SetValue(target, value);

        /// <summary>
        /// Compiles a lambda that casts and assigns, faster per call than reflection.
        /// </summary>
        public static readonly Func<PropertyInfo, Action<object, object>> CompiledLambdaAdapterFactory =
            propertyInfo =>
            {
                var target = Expression.Parameter(typeof(object), "target");
                var value = Expression.Parameter(typeof(object), "value");
                var body = Expression.Call(
                    Expression.Convert(target, propertyInfo.DeclaringType),
                    propertyInfo.GetSetMethod(true),
                    Expression.Convert(value, propertyInfo.PropertyType));
                return Expression.Lambda<Action<object, object>>(body, target, value).Compile();
            };

        public static Func<PropertyInfo, Action<object, object>> PropertySetOptimizerFactory { get; set; } = PropertyCallAdapterFactory;

        private Action<object, object> setter;

        public string FieldName { get; set; }

        public PropertyInfo PropertyInfo { get; set; }

        public void SetValue(object target, object value)
        {
            if (setter == null)
                setter = PropertySetOptimizerFactory(PropertyInfo);
            setter(target, value);
        }
    }
}
