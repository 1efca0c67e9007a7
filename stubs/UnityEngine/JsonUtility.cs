// Stand-in for the Unity engine (UnityEngine): JsonUtility (reading only), with Unity's rules (the serialized
// fields of Serialization.cs: public and [SerializeField] fields, arrays, lists, nested [Serializable]
// classes/structs; enums as numbers; no top-level arrays or primitives), read with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {

    public static class JsonUtility {

        public static T FromJson<T>(string json) {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type) {
            if(string.IsNullOrEmpty(json)) {
                return null;
            }
            if(type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsEnum) {
                throw new ArgumentException("JSON must represent an object type.");
            }
            JsonDocument document;
            try {
                document = JsonDocument.Parse(json);
            } catch(JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using(document) {
                if(document.RootElement.ValueKind != JsonValueKind.Object) {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                object result = Serialization.CreateInstance(type);
                ReadFields(document.RootElement, result);
                return result;
            }
        }

        // ---------------------------------------------------------------- reading

        private static void ReadFields(JsonElement element, object target) {
            foreach(FieldInfo f in Serialization.SerializedFields(target.GetType())) {
                JsonElement value;
                if(!element.TryGetProperty(f.Name, out value)) {
                    continue;
                }
                object current = f.GetValue(target);
                object read;
                if(TryRead(value, f.FieldType, current, out read)) {
                    f.SetValue(target, read);
                }
            }
        }

        private static bool TryRead(JsonElement value, Type type, object current, out object result) {
            result = null;
            try {
                if(type == typeof(string)) {
                    if(value.ValueKind != JsonValueKind.String) {
                        return false;
                    }
                    result = value.GetString();
                    return true;
                }
                if(type == typeof(bool)) {
                    if(value.ValueKind != JsonValueKind.True && value.ValueKind != JsonValueKind.False) {
                        return false;
                    }
                    result = value.GetBoolean();
                    return true;
                }
                if(type.IsEnum) {
                    if(value.ValueKind != JsonValueKind.Number) {
                        return false;
                    }
                    result = Enum.ToObject(type, value.GetInt64());
                    return true;
                }
                if(type.IsPrimitive) {
                    if(value.ValueKind != JsonValueKind.Number) {
                        return false;
                    }
                    result = type == typeof(float) || type == typeof(double)
                        ? Convert.ChangeType(value.GetDouble(), type)
                        : Convert.ChangeType(value.TryGetInt64(out long l) ? l : (long)value.GetDouble(), type);
                    return true;
                }
                if(typeof(Object).IsAssignableFrom(type)) {
                    return false;   // object references are not restored from JSON
                }
                if(type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) {
                    if(value.ValueKind != JsonValueKind.Array) {
                        return false;
                    }
                    Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach(JsonElement item in value.EnumerateArray()) {
                        object read;
                        list.Add(TryRead(item, elementType, null, out read) ? read : DefaultOf(elementType));
                    }
                    if(type.IsArray) {
                        Array array = Array.CreateInstance(elementType, list.Count);
                        list.CopyTo(array, 0);
                        result = array;
                    } else {
                        result = list;
                    }
                    return true;
                }
                if(value.ValueKind != JsonValueKind.Object) {
                    return false;
                }
                object obj = current ?? Serialization.CreateInstance(type);
                ReadFields(value, obj);
                result = obj;
                return true;
            } catch(Exception) {
                return false;
            }
        }

        private static object DefaultOf(Type type) {
            return type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(string) ? "" : null);
        }
    }
}
