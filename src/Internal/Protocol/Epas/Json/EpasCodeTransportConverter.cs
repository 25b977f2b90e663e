/*
 * Lets Newtonsoft read and write an enum by a per-member code taken from JsonStringAttribute,
 * falling back to the member name. Writing looks up the attribute on the field named after the
 * value. Reading scans the enum's public static fields and returns the first that GetFields yields
 * whose attribute value matches exactly or whose name matches ignoring case.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Ixdara.Vim.Internal.Protocol.Epas.Json {
    /// <summary>
    /// Reads and writes an enum T (or T?) as the [JsonString] value of its member; a member
    /// without one travels as its name.
    /// </summary>
    internal class EpasCodeTransportConverter<T> : JsonConverter where T : struct {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(T) || objectType == typeof(T?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value == null) {
                writer.WriteNull();
                return;
            }
            // Null is handled above, so the unboxing cast only ever sees a value.
            writer.WriteValue(ToCode((T)value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                if (objectType == typeof(T?)) {
                    return null;
                }
                throw new JsonSerializationException("Null is no value of " + typeof(T).Name);
            }
            string code = reader.Value.ToString();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                JsonStringAttribute attribute = field.GetCustomAttribute<JsonStringAttribute>();
                // The attribute comparison is exact, but the name comparison ignores case, so
                // "card" finds a member named Card. A numeric token is compared through its string
                // form, such as "1".
                if ((attribute != null && attribute.Value == code) || string.Equals(field.Name, code, StringComparison.OrdinalIgnoreCase)) {
                    return field.GetValue(null);
                }
            }
            throw new JsonSerializationException("Unknown " + typeof(T).Name + " value: " + code);
        }

        private static string ToCode(T value) {
            string name = value.ToString();
            // An undefined value prints as digits, for example "7". No field has that name, so
            // field is null and "7" is written as is.
            FieldInfo field = typeof(T).GetField(name);
            JsonStringAttribute attribute = field == null ? null : field.GetCustomAttribute<JsonStringAttribute>();
            return attribute == null ? name : attribute.Value;
        }
    }
}
