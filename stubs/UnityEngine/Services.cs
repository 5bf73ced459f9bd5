// Stand-in for Unity's services: Debug (to the console), PlayerPrefs (kept in a JSON file whose
// path the environment variable UNITY_PLAYERPREFS can set), JsonUtility (public fields of
// [Serializable] classes, as the engine's serializer), Resources (serves no assets: an empty
// Resources folder) and Application.Quit (ends the player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Log("Log", message);
        }

        /// <summary>
        /// The context object is ignored; in Unity it is the object the Editor highlights when the
        /// message is selected.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Engine.Log("Log", message);
        }

        public static void LogWarning(object message)
        {
            Engine.Log("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Engine.Log("Warning", message);
        }

        public static void LogError(object message)
        {
            Engine.Log("Error", message);
        }

        public static void LogError(object message, Object context)
        {
            Engine.Log("Error", message);
        }
    }

    /// <summary>
    /// Values live in memory; Save writes them to the file, and the first use reads it.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
                return string.IsNullOrEmpty(path)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity-standin", "PlayerPrefs.json")
                    : path;
            }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }

                return values;
            }
        }

        /// <summary>
        /// Drops what is in memory, so the next use reads the file again.
        /// </summary>
        internal static void Reload()
        {
            values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            string directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetSingle() : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out int result) ? result : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
        }
    }

    /// <summary>
    /// Public instance fields only (and [SerializeField] private ones); enums as numbers; lists,
    /// arrays and nested [Serializable] classes. As in the engine, a null string is written as ""
    /// and a null nested class as a default object; reading skips the constructor, so fields the
    /// text lacks keep their default value.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteObject(writer, obj, obj.GetType());
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            using JsonDocument document = JsonDocument.Parse(json);
            return (T)ReadObject(document.RootElement, typeof(T));
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            // GetFields does not return private fields declared in base classes, so a
            // [SerializeField] private field of a base class is neither written nor read here,
            // though Unity serializes it.
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) yield return field;
            }
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, Type type)
        {
            writer.WriteStartObject();
            foreach (FieldInfo field in Fields(type))
            {
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Any type not matched below is written as an object of its fields, with no check for
        /// [Serializable] or for types such as Dictionary, which Unity's serializer leaves out.
        /// </summary>
        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (ElementType(type) is Type elementType)
            {
                writer.WriteStartArray();
                if (value != null)
                {
                    // Element values go back through WriteValue, so a list of lists becomes nested
                    // arrays; Unity's serializer does not support nested lists.
                    foreach (object item in (IEnumerable)value) WriteValue(writer, item, elementType);
                }

                writer.WriteEndArray();
            }
            else WriteObject(writer, value ?? Activator.CreateInstance(type, true), type);
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        private static object ReadObject(JsonElement element, Type type)
        {
            if (element.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: an object was expected for " + type.Name + ".");
            object obj = RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo field in Fields(type))
            {
                if (element.TryGetProperty(field.Name, out JsonElement value)) field.SetValue(obj, ReadValue(value, field.FieldType));
            }

            return obj;
        }

        private static object ReadValue(JsonElement element, Type type)
        {
            if (type == typeof(string)) return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ToString();
            if (type == typeof(bool)) return element.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, element.GetInt64());
            if (type == typeof(float)) return element.GetSingle();
            if (type == typeof(double)) return element.GetDouble();
            if (type.IsPrimitive) return Convert.ChangeType(element.GetInt64(), type);
            Type elementType = ElementType(type);
            if (elementType == null) return ReadObject(element, type);

            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (JsonElement item in element.EnumerateArray()) list.Add(ReadValue(item, elementType));
            if (!type.IsArray) return list;
            Array array = Array.CreateInstance(elementType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        /// <summary>
        /// No asset is served, so every path is missing.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        /// <summary>
        /// Built-in resources exist for any name: fonts are data the stand-in does not draw.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out Object resource))
            {
                resource = (Object)Activator.CreateInstance(typeof(T), true);
                resource.name = path;
                builtins[path] = resource;
            }

            return resource as T;
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
