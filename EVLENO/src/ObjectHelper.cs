using System.Collections.Generic;
using System.Reflection;

namespace EVLENO
{
    public class ObjectHelper
    {
        /// <summary>
        /// Get the properties of an object as key-value pair
        /// </summary>
        public static Dictionary<string, object> GetProperties(object obj)
        {
            var objectProperties = obj.GetType().GetRuntimeProperties();
            var dictionary = new Dictionary<string, object>();
            foreach (var property in objectProperties)
            {
                // Add throws on a repeated name, such as a hidden base property, and GetValue
                // throws for an indexer.
                dictionary.Add(property.Name, property.GetValue(obj));
            }
            return dictionary;
        }

        /// <summary>
        /// Get the properties of an object as a dictionary with a specific type
        /// </summary>
        public static Dictionary<string, T> GetProperties<T>(object obj)
        {
            var objectProperties = GetProperties(obj);
            var dictionary = new Dictionary<string, T>();
            foreach (var objectProperty in objectProperties)
            {
                // Plain cast without conversion: a mismatched value throws InvalidCastException,
                // and null fails when T is a value type.
                dictionary.Add(objectProperty.Key, (T)objectProperty.Value);
            }
            return dictionary;
        }
    }
}
