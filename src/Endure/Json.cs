/*
 * Converts JSON text into plain .NET values with System.Text.Json, and back again. Deserialize
 * parses a JsonDocument, and ToObject rebuilds it recursively as dictionaries, lists and scalars.
 * Serialize walks an object graph with Write into a UTF-8 buffer. Objects that are not scalars,
 * dictionaries or sequences are turned into field dictionaries by ObjectParser first. ObjectParser
 * also shapes the deserialized values back into typed fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Endure
{
    /// <summary>
    /// Reads JSON text into Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool
    /// and null, and writes the same shapes (any other object by its public fields) back to text.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Returns null when the text is not valid JSON.
        /// </summary>
        public static object Deserialize(string json)
        {
            // JsonDocument.Parse throws ArgumentNullException on null, and the JsonException catch
            // below would not stop it, so null is answered here.
            if (json == null)
            {
                return null;
            }

            try
            {
                // The document is disposed after conversion, which is only sound because ToObject
                // copies every value into new dictionaries, lists and strings.
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return ToObject(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                // The writer's using ends before ToArray so that disposing it flushes the buffered
                // output into the stream.
                using (var writer = new Utf8JsonWriter(stream))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object ToObject(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // With a repeated property name the indexer keeps the last value.
                        dict[property.Name] = ToObject(property.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long l;
                    // Numbers that fit in Int64 come back as long, for example 3 becomes 3L, and
                    // others such as 3.5 or 1e30 come back as double.
                    if (element.TryGetInt64(out l))
                    {
                        return l;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                // JSON null, and any other kind, maps to null.
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object obj)
        {
            if (obj == null)
            {
                writer.WriteNullValue();
            }
            else if (obj is string || obj is char || obj is Enum || obj is DateTime)
            {
                // Enums are written by name, chars as one-character strings, and DateTime in
                // round-trip "o" form. ToObject reads all of them back only as strings.
                writer.WriteStringValue(obj is DateTime ? ((DateTime)obj).ToString("o") : obj.ToString());
            }
            else if (obj is bool)
            {
                writer.WriteBooleanValue((bool)obj);
            }
            else if (obj is float || obj is double || obj is decimal)
            {
                // float, double and decimal are all written through double.
                writer.WriteNumberValue(Convert.ToDouble(obj));
            }
            else if (obj is IConvertible && ((IConvertible)obj).GetTypeCode() >= TypeCode.SByte && ((IConvertible)obj).GetTypeCode() <= TypeCode.UInt64)
            {
                // Type codes SByte through UInt64 cover every integral type. Going through decimal
                // keeps ulong values above long.MaxValue exact.
                writer.WriteNumberValue(Convert.ToDecimal(obj));
            }
            else if (obj is IDictionary)
            {
                // Dictionaries must be tested before IEnumerable, since an IDictionary would
                // otherwise be written as an array of its entries.
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    // Keys become property names through ToString, so a key of 7 is written as
                    // "7".
                    writer.WritePropertyName(entry.Key.ToString());
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (obj is IEnumerable)
            {
                // Strings are IEnumerable too, but the string case above catches them first, so
                // they are never written as arrays of chars.
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)obj)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            }
            else
            {
                // Any other object is written as an object of its public instance fields, and
                // ObjectParser recurses into nested values.
                Write(writer, ObjectParser.toJsonDictionary(obj));
            }
        }
    }
}
