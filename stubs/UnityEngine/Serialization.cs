// Stand-in for the Unity engine (UnityEngine): the rules of Unity's serializer, for Instantiate (what a
// copy takes from its original). A field is serialized when it is an instance field, not
// const/readonly/[NonSerialized], public or [SerializeField] (fields of the engine's own types count
// whatever their access), and of a serializable type: primitive, enum, string, UnityEngine.Object reference,
// a [Serializable] class/struct, or a one-dimensional array / List<T> of those.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {

    internal static class Serialization {

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private const int MaxDepth = 10;

        internal static bool IsEngineType(Type type) {
            return type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
        }

        private static bool IsListType(Type type) {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static bool IsSerializableType(Type type) {
            if(type.IsPrimitive || type.IsEnum || type == typeof(string)) {
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            }
            if(typeof(Object).IsAssignableFrom(type)) {
                return true;
            }
            if(type.IsArray) {
                Type element = type.GetElementType();
                return type.GetArrayRank() == 1 && !element.IsArray && !IsListType(element) && IsSerializableType(element);
            }
            if(IsListType(type)) {
                Type element = type.GetGenericArguments()[0];
                return !element.IsArray && !IsListType(element) && IsSerializableType(element);
            }
            if(typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsGenericType || type.IsPointer) {
                return false;
            }
            if(type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)) {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>The serialized fields of a type, base classes first (MonoBehaviour and the engine's
        /// Object/Component/Behaviour internals excluded).</summary>
        internal static FieldInfo[] SerializedFields(Type type) {
            FieldInfo[] cached;
            if(s_Fields.TryGetValue(type, out cached)) {
                return cached;
            }
            List<Type> chain = new List<Type>();
            for(Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ValueType); t = t.BaseType) {
                chain.Insert(0, t);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach(Type t in chain) {
                bool engine = IsEngineType(t);
                foreach(FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if(f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) {
                        continue;
                    }
                    if(!(f.IsPublic || engine || f.IsDefined(typeof(SerializeField), false))) {
                        continue;
                    }
                    if(IsSerializableType(f.FieldType)) {
                        fields.Add(f);
                    }
                }
            }
            cached = fields.ToArray();
            s_Fields[type] = cached;
            return cached;
        }

        internal static object CreateInstance(Type type) {
            if(type.IsValueType) {
                return Activator.CreateInstance(type);
            }
            if(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Copies the serialized fields of source into target (same type).</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> remap) {
            foreach(FieldInfo f in SerializedFields(source.GetType())) {
                f.SetValue(target, CopyValue(f.GetValue(source), remap, 0));
            }
        }

        /// <summary>A copy of a serialized value: Object references remapped (or kept), arrays and lists
        /// copied, [Serializable] classes/structs copied by value.</summary>
        internal static object CopyValue(object value, Dictionary<Object, Object> remap, int depth) {
            // A null [Serializable] class field stays null in the copy here, whereas Unity's
            // serializer cannot hold null for such fields and gives the copy a new default
            // instance.
            if(value == null) {
                return null;
            }
            Type type = value.GetType();
            if(value is Object) {
                Object mapped;
                return remap != null && remap.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if(type.IsPrimitive || type.IsEnum || value is string) {
                return value;
            }
            if(depth > MaxDepth) {
                return null;
            }
            if(type.IsArray) {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for(int i = 0; i < source.Length; i++) {
                    copy.SetValue(CopyValue(source.GetValue(i), remap, depth + 1), i);
                }
                return copy;
            }
            if(IsListType(type)) {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach(object item in (IList)value) {
                    copy.Add(CopyValue(item, remap, depth + 1));
                }
                return copy;
            }
            // The copy is built from the value's runtime type, so a derived instance keeps its
            // derived fields, while Unity's serializer works from the field's declared type and
            // drops them.
            object result = CreateInstance(type);
            foreach(FieldInfo f in SerializedFields(type)) {
                f.SetValue(result, CopyValue(f.GetValue(value), remap, depth + 1));
            }
            return result;
        }
    }
}
