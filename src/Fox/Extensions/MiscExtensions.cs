/*
 * Holds independent extension helpers for delegates, strings, collections, reflection, enums,
 * vectors and transforms, plus a difficulty scaling for tuning values. Only ApplyDifficulty(int)
 * routes through its float overload, and GetInterface routes through FoxBase.GetInterface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fox.Extensions
{
    public static class MiscExtensions
    {
        /// <summary>
        /// Each tuning value passes through the game's difficulty, which is 1 here (nothing sets
        /// another); inverse values (patience, time) are divided by it, the others multiplied.
        /// </summary>
        private const float Difficulty = 1f;

        /// <summary>
        /// A null delegate does nothing, so events without subscribers can be raised directly.
        /// </summary>
        public static void SafeInvoke(this Action action)
        {
            action?.Invoke();
        }

        public static void SafeInvoke<T>(this Action<T> action, T argument)
        {
            action?.Invoke(argument);
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            action?.Invoke(argument1, argument2);
        }

        public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 argument1, T2 argument2, T3 argument3)
        {
            action?.Invoke(argument1, argument2, argument3);
        }

        public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 argument1, T2 argument2, T3 argument3, T4 argument4)
        {
            action?.Invoke(argument1, argument2, argument3, argument4);
        }

        /// <summary>
        /// Meant to be started as a coroutine; a null action is skipped after the wait.
        /// </summary>
        public static IEnumerator DelayInvoke(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action.SafeInvoke();
        }

        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// "big red lift" and "big_red-lift" both give "BigRedLift".
        /// </summary>
        public static string ToPascalCase(this string value)
        {
            // Null or empty is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // RemoveEmptyEntries means "a__b" gives no empty word, which the w[0] below would fail
            // on. The rest of each word is kept as is, so "bIG" becomes "BIG".
            var words = value.Split(new[] { ' ', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Select(w => char.ToUpper(w[0], CultureInfo.InvariantCulture) + w.Substring(1)));
        }

        public static StringBuilder AppendLineFormat(this StringBuilder builder, string format, params object[] arguments)
        {
            return builder.AppendFormat(format, arguments).AppendLine();
        }

        public static T GetRandomElement<T>(this IEnumerable<T> source)
        {
            // Reuses the collection when it already is a list; otherwise it is enumerated once
            // into a copy.
            var items = source as IList<T> ?? source.ToList();
            // Random.Range excludes the upper bound for ints, so the index is between 0 and Count
            // - 1; an empty source gives default.
            return items.Count == 0 ? default : items[Random.Range(0, items.Count)];
        }

        public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
        {
            // Copies first so items may be the list itself; each item removes only its first
            // occurrence.
            foreach (var item in items.ToList())
            {
                list.Remove(item);
            }
        }

        /// <summary>
        /// The instance fields (of any access, the base classes' too) that carry TAttribute.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllFieldsWithAttribute<TAttribute>(this Type type) where TAttribute : Attribute
        {
            // DeclaredOnly together with the BaseType walk picks up private fields of base
            // classes, which GetFields on the derived type leaves out.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags).Where(f => f.IsDefined(typeof(TAttribute), true)))
                {
                    yield return field;
                }
            }
        }

        /// <summary>
        /// Converts to the enum value of TEnum with the same name; false when it has none.
        /// </summary>
        public static bool TryConvertEnum<TEnum>(this Enum value, out TEnum result) where TEnum : struct
        {
            // Matching is by name, not by numeric value.
            return Enum.TryParse(value.ToString(), out result);
        }

        public static float ApplyDifficulty(this float value, bool inverse = false)
        {
            // With Difficulty 1, 30 stays 30 either way.
            return inverse ? value / Difficulty : value * Difficulty;
        }

        public static float ApplyDifficulty(this int value, bool inverse = false)
        {
            // The int is widened first, so the result is always a float.
            return ApplyDifficulty((float) value, inverse);
        }

        public static Vector3 ReplaceX(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }

        public static Vector3 ReplaceY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

        public static void ResetLocal(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static void DestroyAllChildren(this Transform transform, bool immediate = false)
        {
            // Walking backwards keeps the indices valid when DestroyImmediate removes children at
            // once; Destroy only removes them at the end of the frame.
            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i).gameObject;
                if (immediate)
                {
                    UnityEngine.Object.DestroyImmediate(child);
                }
                else
                {
                    UnityEngine.Object.Destroy(child);
                }
            }
        }

        public static T GetInterface<T>(this Transform transform) where T : class
        {
            // Searches only the transform's own components, not its children.
            return FoxBase.GetInterface<T>(transform);
        }
    }
}
