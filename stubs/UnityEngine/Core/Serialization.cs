// Stand-in for the Unity engine: the serialization field rules (which fields Unity keeps), shared by
// AddComponent (empty instances), Instantiate (deep copy) and Resources (JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerialRules
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Types of this assembly stand in for engine-native state: all their data fields count.</summary>
        internal static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out FieldInfo[] found))
            {
                return found;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform)
                && t != typeof(RectTransform) && t != typeof(GameObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || !IsSerializable(f.FieldType))
                    {
                        continue;
                    }
                    if (f.IsPublic || IsEngineType(t) || f.IsDefined(typeof(SerializeField), true))
                    {
                        list.Add(f);
                    }
                }
            }
            found = list.ToArray();
            _fields[type] = found;
            return found;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(t.GetGenericArguments()[0]);
            }
            return IsSerializableClass(t);
        }

        private static bool IsElement(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);

        internal static bool IsSerializableClass(Type t) =>
            !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && t.IsDefined(typeof(SerializableAttribute), false);

        /// <summary>Null serialized strings, arrays, lists and [Serializable] class values get empty instances, as Unity does.</summary>
        internal static void FillEmpty(object target, int depth = 0)
        {
            // Nesting stops after eight levels (depth 0 to 7), where Unity's serializer goes to
            // ten, so deeper null fields stay null here.
            if (depth > 7 || IsEngineType(target.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value != null || typeof(Object).IsAssignableFrom(t))
                {
                    if (value != null && !t.IsValueType && IsSerializableClass(t))
                    {
                        FillEmpty(value, depth + 1);
                    }
                    continue;
                }
                if (t == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (t.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType)
                {
                    f.SetValue(target, Activator.CreateInstance(t));
                }
                else if (!t.IsValueType)
                {
                    object v = New(t);
                    FillEmpty(v, depth + 1);
                    f.SetValue(target, v);
                }
            }
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            object o = RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object)
            {
                typeof(Object).GetConstructor(Type.EmptyTypes).Invoke(o, null);
            }
            return o;
        }

        /// <summary>Copies the serialized fields of one object onto another of the same type.</summary>
        internal static void CopyFields(object from, object to, Func<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
            }
        }

        /// <summary>Unity's copy of a serialized value: objects by (remapped) reference, the rest by value.</summary>
        internal static object CopyValue(object value, Func<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map(o);
                case string _:
                    return value;
                case Array a:
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    }
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map, depth));
                    }
                    return newList;
            }
            Type t = value.GetType();
            // Past depth 7 a class value is handed back shared with the source rather than copied,
            // while Unity copies to ten levels.
            if (t.IsPrimitive || t.IsEnum || depth > 7 || !IsSerializableClass(t))
            {
                return value;
            }
            object result = t.IsValueType ? value : New(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }
    }
}
