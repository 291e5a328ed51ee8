/*
 * Gives subclasses coroutine handling keyed by the MethodInfo of the delegate passed in, so a
 * routine started through StartCoroutine(Func) can later be stopped by passing the same method,
 * with no need to keep the Coroutine handle. Repeated invokes are tracked per method as well, with
 * one schedule per method. The static helpers wrap Unity scene searches and store booleans in
 * PlayerPrefs as 0 or 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fox
{
    /// <summary>
    /// MonoBehaviour base of the framework: delayed calls, coroutines and repeated invokes started
    /// from a method (and stopped by the same method), scene lookups and PlayerPrefs helpers.
    /// </summary>
    public class FoxBase : MonoBehaviour
    {
        /// <summary>
        /// Every coroutine started from each method. Entries leave only through StopTracked, so
        /// handles of finished coroutines stay listed until then.
        /// </summary>
        private readonly Dictionary<MethodInfo, List<Coroutine>> _methodCoroutines = new Dictionary<MethodInfo, List<Coroutine>>();
        /// <summary>
        /// One running repeat per action method; the delegate's target object is not part of the
        /// key.
        /// </summary>
        private readonly Dictionary<MethodInfo, Coroutine> _repeatingInvokes = new Dictionary<MethodInfo, Coroutine>();

        public Vector3 Position => transform.position;

        public Vector3 LocalPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        /// <summary>
        /// Not tracked, so StopCoroutine(Func) cannot stop it; only the returned handle can.
        /// </summary>
        public Coroutine Delay(float seconds, Action action)
        {
            return StartCoroutine(DelayAsync(seconds, action));
        }

        public Coroutine StartCoroutine(Func<IEnumerator> routine)
        {
            // Two starts from the same method add two handles, and both are stopped together.
            return Track(routine.Method, StartCoroutine(routine()));
        }

        public Coroutine StartCoroutine<T>(Func<T, IEnumerator> routine, T argument)
        {
            return Track(routine.Method, StartCoroutine(routine(argument)));
        }

        /// <summary>
        /// Stops every coroutine that was started from this method.
        /// </summary>
        public void StopCoroutine(Func<IEnumerator> routine)
        {
            StopTracked(routine.Method);
        }

        public void StopCoroutine<T>(Func<T, IEnumerator> routine)
        {
            StopTracked(routine.Method);
        }

        public void InvokeRepeating(Action action, float time, float repeatRate)
        {
            // Cancelling first means a second call replaces the schedule instead of running the
            // action twice.
            CancelInvoke(action);
            _repeatingInvokes[action.Method] = StartCoroutine(InvokeRepeatingAsync(action, time, repeatRate));
        }

        public void CancelInvoke(Action action)
        {
            if (_repeatingInvokes.TryGetValue(action.Method, out var coroutine))
            {
                _repeatingInvokes.Remove(action.Method);
                // Calls the MonoBehaviour overload that takes a Coroutine handle.
                StopCoroutine(coroutine);
            }
        }

        public List<T> GetComponentList<T>()
        {
            return GetComponentsInChildren<T>(true).ToList();
        }

        public static T GetObject<T>() where T : Object
        {
            return FindObjectOfType<T>();
        }

        public static T[] GetObjects<T>() where T : Object
        {
            return FindObjectsOfType<T>();
        }

        public static T GetInterface<T>() where T : class
        {
            return GetAllInterfaces<T>().FirstOrDefault();
        }

        public static T GetInterface<T>(Transform target, bool includeChildren = false) where T : class
        {
            // With includeChildren, inactive children are searched too.
            var components = includeChildren ? target.GetComponentsInChildren<Component>(true) : target.GetComponents<Component>();
            return components.OfType<T>().FirstOrDefault();
        }

        public static IEnumerable<T> GetAllInterfaces<T>() where T : class
        {
            // FindObjectsOfType finds only active objects, so interfaces on inactive objects are
            // missed.
            return FindObjectsOfType<MonoBehaviour>().OfType<T>();
        }

        /// <summary>
        /// The first T below root, not counting root itself; null when there is none.
        /// </summary>
        public static T GetComponentInChildrenOnly<T>(Transform root) where T : Component
        {
            return root.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.transform != root);
        }

        public static bool GetPlayerPrefsBool(string key)
        {
            // A missing key, or any stored value other than 1, reads as false.
            return PlayerPrefs.GetInt(key, 0) == 1;
        }

        public static void SetPlayerPrefsBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
            // Saved at once, so the value is written to storage immediately.
            PlayerPrefs.Save();
        }

        private Coroutine Track(MethodInfo method, Coroutine coroutine)
        {
            if (!_methodCoroutines.TryGetValue(method, out var coroutines))
            {
                coroutines = new List<Coroutine>();
                _methodCoroutines[method] = coroutines;
            }
            coroutines.Add(coroutine);
            return coroutine;
        }

        private void StopTracked(MethodInfo method)
        {
            if (!_methodCoroutines.TryGetValue(method, out var coroutines))
            {
                return;
            }
            _methodCoroutines.Remove(method);
            // Null handles are skipped.
            foreach (var coroutine in coroutines.Where(c => c != null))
            {
                StopCoroutine(coroutine);
            }
        }

        private static IEnumerator DelayAsync(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        private static IEnumerator InvokeRepeatingAsync(Action action, float time, float repeatRate)
        {
            // The first call comes after time, then every repeatRate: with 2 and 0.5 the action
            // runs at 2, 2.5, 3 seconds and on until cancelled.
            yield return new WaitForSeconds(time);
            while (true)
            {
                action();
                yield return new WaitForSeconds(repeatRate);
            }
        }
    }
}
