// Stand-in for the Unity engine (UnityEngine): JsonUtility, mapping public fields with System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Public fields only (properties are left out, like Unity); enums as numbers.
        /// </summary>
        internal static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        foreach (var p in info.Properties.Where(p => p.AttributeProvider is PropertyInfo).ToList())
                            info.Properties.Remove(p);
                        if (info.Kind == JsonTypeInfoKind.Object)
                            info.OnDeserialized = FillEmpty;
                    }
                }
            }
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        /// <summary>
        /// Like Unity, arrays, lists and strings missing from the JSON come as empty ones.
        /// </summary>
        private static void FillEmpty(object obj)
        {
            foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.GetValue(obj) == null))
            {
                var t = f.FieldType;
                if (t == typeof(string))
                    f.SetValue(obj, "");
                else if (t.IsArray)
                    f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(obj, Activator.CreateInstance(t));
            }
        }
    }
}
