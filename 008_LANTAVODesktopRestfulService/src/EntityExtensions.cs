using System.Collections.Generic;
using System.Reflection;

namespace LANTAVO.Common.Extensions
{
    /// <summary>
    /// Reads a request model into name/value pairs for a url-encoded form post.
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// The entity's public instance properties, by property name; properties holding null are
        /// left out.
        /// </summary>
        public static Dictionary<string, object> SimpleGetFieldAndValues<T>(this T entity)
        {
            var values = new Dictionary<string, object>();
            foreach (PropertyInfo property in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = property.GetValue(entity, null);
                if (value != null)
                {
                    values.Add(property.Name, value);
                }
            }
            return values;
        }
    }
}
