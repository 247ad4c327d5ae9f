/*
 * Maps objects to and from the dictionary-and-list shapes that Json reads and writes, using
 * reflection over public instance fields only. toJsonDictionary goes down through toJsonValue,
 * which leaves scalars as they are, flattens dictionaries and sequences, and recurses into other
 * objects. setObjectFieldsFromJsonDictionary goes the other way through fromJsonValue, which
 * converts each value to the field's declared type and builds arrays, lists, dictionaries and
 * nested objects as needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Endure
{
    /// <summary>
    /// Turns an object's public fields into a JSON-ready dictionary (nested objects become
    /// dictionaries, arrays and lists become List&lt;object&gt;) and fills an object's public fields back
    /// from such a dictionary. Fields missing from the dictionary keep their values.
    /// </summary>
    public static class ObjectParser
    {
        /// <summary>
        /// Properties and non-public fields are skipped. A null obj throws at GetType.
        /// </summary>
        public static Dictionary<string, object> toJsonDictionary(object obj)
        {
            var dict = new Dictionary<string, object>();
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // A field holding another object becomes a nested dictionary, not a reference.
                dict[field.Name] = toJsonValue(field.GetValue(obj));
            }
            return dict;
        }

        public static void setObjectFieldsFromJsonDictionary(object obj, IDictionary<string, object> dict)
        {
            // A null target or dictionary leaves everything untouched.
            if (obj == null || dict == null)
            {
                return;
            }

            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value;
                // Dictionary keys with no matching field are ignored.
                if (dict.TryGetValue(field.Name, out value))
                {
                    field.SetValue(obj, fromJsonValue(value, field.FieldType));
                }
            }
        }

        private static object toJsonValue(object value)
        {
            // Primitives such as int, bool, char and double, along with enums, decimal and
            // strings, are returned as they are, and Json.Write formats them.
            if (value == null || value is string || value is Enum || value.GetType().IsPrimitive || value is decimal)
            {
                return value;
            }
            // Tested before IEnumerable for the same reason as in Json.Write. Keys are
            // stringified.
            if (value is IDictionary)
            {
                var dict = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dict[entry.Key.ToString()] = toJsonValue(entry.Value);
                }
                return dict;
            }
            if (value is IEnumerable)
            {
                var list = new List<object>();
                foreach (object item in (IEnumerable)value)
                {
                    list.Add(toJsonValue(item));
                }
                return list;
            }
            // Any other object, a struct included, becomes a dictionary of its own public fields.
            return toJsonDictionary(value);
        }

        private static object fromJsonValue(object value, Type type)
        {
            if (value == null)
            {
                // A JSON null gives a value type its default, for example 0 for an int field, and
                // gives reference types null.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(object))
            {
                // An object-typed field keeps the parsed shape, such as a dictionary, a list or a
                // long.
                return value;
            }
            // The string check comes before the numeric ones, so a number read into a string field
            // becomes its invariant text, for example 2.5 becomes "2.5".
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                // Enum.Parse accepts the names Json writes and throws on an unknown name.
                // Enum.ToObject accepts the long that Json reads for numbers.
                return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                // This narrows Json's long and double values, so 3L fills an int field as 3. An
                // out-of-range value, such as 5000000000 into an int, throws OverflowException.
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            // JSON arrays arrive as List<object>, which implements IList.
            IList items = value as IList;
            if (type.IsArray && items != null)
            {
                // The array gets one slot per item, and each item is converted to the element
                // type.
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(fromJsonValue(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && items != null)
            {
                // The list type needs a parameterless constructor. The item type comes from the
                // first generic argument, for example int for List<int>, and falls back to object
                // for non-generic lists.
                IList list = (IList)Activator.CreateInstance(type);
                Type itemType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                foreach (object item in items)
                {
                    list.Add(fromJsonValue(item, itemType));
                }
                return list;
            }

            IDictionary<string, object> fields = value as IDictionary<string, object>;
            if (typeof(IDictionary).IsAssignableFrom(type) && fields != null)
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                // The value type comes from the second generic argument, for example int for
                // Dictionary<string,int>. Keys stay strings.
                Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
                foreach (KeyValuePair<string, object> entry in fields)
                {
                    dict[entry.Key] = fromJsonValue(entry.Value, valueType);
                }
                return dict;
            }
            if (fields != null)
            {
                // Passing true allows a non-public parameterless constructor. The new object's
                // fields are then filled recursively.
                object obj = Activator.CreateInstance(type, true);
                setObjectFieldsFromJsonDictionary(obj, fields);
                return obj;
            }
            // This is the remaining case. For example, a DateTime field that Json wrote as an "o"
            // string is parsed back here.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
