// Stand-in for UnityEngine.JsonUtility (part E2): only the members the game calls. Not Unity's code.
// Reads and writes the public instance fields through System.Text.Json.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>An object of the public instance fields; pretty output indents by 4 spaces.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            var writerOptions = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = Options.Encoder };
            using (var writer = new Utf8JsonWriter(stream, writerOptions))
            {
                writer.WriteStartObject();
                foreach (FieldInfo f in Fields(obj))
                {
                    writer.WritePropertyName(f.Name);
                    JsonSerializer.Serialize(writer, f.GetValue(obj), f.FieldType, Options);
                }
                writer.WriteEndObject();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Sets each public instance field named in the JSON object; the others keep their values.
        /// Broken JSON or a value of the wrong type throws.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                    throw new ArgumentException("JSON must represent an object type.");
                foreach (FieldInfo f in Fields(objectToOverwrite))
                    if (doc.RootElement.TryGetProperty(f.Name, out JsonElement value))
                        f.SetValue(objectToOverwrite, value.Deserialize(f.FieldType, Options));
            }
        }

        static FieldInfo[] Fields(object obj) =>
            Array.FindAll(obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance),
                          f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)));
    }
}
