// Stand-in for the Unity engine: coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _waitFrame;
        internal double _waitUntil;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _root = routine;
            _stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            _running.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            c._wait = null;
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!more)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0)
                    {
                        Finish(c);
                        foreach (Coroutine waiter in _running.ToArray())
                        {
                            if (waiter._wait == (object)c && !waiter._done)
                            {
                                Advance(waiter);
                            }
                        }
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    c._stack.Push(nested);
                    continue;
                }
                c._wait = y;
                c._waitFrame = PlayerLoop.InStep ? Time.frameCount : Time.frameCount - 1;
                if (y is WaitForSeconds w)
                {
                    c._waitUntil = Time._time + w._seconds;
                }
                else if (y is WaitForEndOfFrame && PlayerLoop.PastEndOfFrame)
                {
                    c._waitFrame++;
                }
                return;
            }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c._wait)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame && Time.frameCount >= c._waitFrame;
                case Coroutine other:
                    return !endOfFrame && other._done;
                case AsyncOperation op:
                    return !endOfFrame && op.isDone;
                case CustomYieldInstruction custom:
                    return !endOfFrame && Time.frameCount > c._waitFrame && !custom.keepWaiting;
                case WaitForSeconds _:
                    return !endOfFrame && Time.frameCount > c._waitFrame && Time._time + 1e-5 >= c._waitUntil;
                default:
                    return !endOfFrame && Time.frameCount > c._waitFrame;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (!c._done && Ready(c, endOfFrame))
                {
                    Advance(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c._done = true;
            _running.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._owner == (object)owner && (c == (object)coroutine || (routine != null && c._root == routine)))
                {
                    Finish(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._owner == (object)owner)
                {
                    Finish(c);
                }
            }
        }

        internal static void Clear()
        {
            _running.ForEach(c => c._done = true);
            _running.Clear();
        }
    }
}
