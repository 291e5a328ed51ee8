// Stand-in for DOTween (Demigiant): tweens, tweeners and sequences that run over the frames, ticked on
// UnityEngine.PlayerLoop.Ticking with Time.deltaTime (Time.unscaledDeltaTime when time scale is ignored).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete;

        internal object target;
        internal float delay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = DOTween.defaultEaseType;
        internal AnimationCurve easeCurve;
        internal bool isRelative, ignoreTimeScale;
        internal bool active = true, isPlaying = true;
        internal Sequence parent;

        // Position on the tween's own timeline, delay included.
        internal float position;
        private bool _startedUp, _startCalled, _playCalled, _complete;
        private int _completedLoops;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        internal bool StartedUp => _startedUp;

        internal void Tick(float dt)
        {
            if (!_playCalled)
            {
                _playCalled = true;
                onPlay?.Invoke();
                if (!active) return;
            }
            Goto(position + dt);
        }

        /// <summary>Moves to a position on the tween's timeline; going back only re-applies values.</summary>
        internal void Goto(float pos)
        {
            if (pos < position)
            {
                position = pos;
                if (!_startedUp) return;
                float back = Math.Max(0f, pos - delay);
                _complete = loops >= 0 && back >= duration * loops;
                _completedLoops = _complete ? loops : (duration > 0f ? (int)(back / duration) : 0);
                if (_complete) Apply(loops - 1, duration);
                else Apply(_completedLoops, back - _completedLoops * duration);
                return;
            }
            position = pos;
            if (pos < delay) return;
            if (!_startedUp)
            {
                _startedUp = true;
                Startup();
            }
            if (!_startCalled)
            {
                _startCalled = true;
                onStart?.Invoke();
                if (!active) return;
            }
            float t = pos - delay;
            bool done = loops >= 0 && t >= duration * loops;
            int loop = done ? loops : (duration > 0f ? (int)(t / duration) : 0);
            while (_completedLoops < loop)
            {
                Apply(_completedLoops, duration);
                _completedLoops++;
                if (!active) return;
                onStepComplete?.Invoke();
                if (!active) return;
            }
            if (!done) Apply(loop, t - loop * duration);
            if (!active) return;
            onUpdate?.Invoke();
            if (done && !_complete)
            {
                _complete = true;
                onComplete?.Invoke();
                // A callback may have restarted the tween; only a tween still complete is killed.
                if (parent == null && _complete) Kill();
            }
        }

        private void Apply(int loop, float loopPos)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                Kill();
                return;
            }
            float p = duration > 0f ? loopPos / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
            ApplyAt(p, loop);
        }

        internal virtual void Startup()
        {
        }

        /// <summary>Applies the state at the linear fraction p (0..1) of one loop.</summary>
        internal abstract void ApplyAt(float p, int loop);

        internal float Eased(float p)
        {
            if (easeCurve != null) return easeCurve.Evaluate(p);
            // Overshoot and period are fixed here at the library's defaults (1.70158 and 0),
            // whereas the library passes the values a tween was given through SetEase. With period
            // 0, OutElastic falls back to 0.3 of a loop.
            return EaseManager.Evaluate(ease, null, p, 1f, 1.70158f, 0f);
        }

        internal void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            _playCalled = false;
        }

        internal void Restart()
        {
            Goto(0f);
            _playCalled = false;
            isPlaying = true;
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && loops >= 0) Goto(FullDuration);
            Kill();
        }

        internal void Kill()
        {
            active = false;
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void SetFrom(bool relative);
    }

    /// <summary>A tweener of one value reached through a getter and a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly Func<T, T, T> _add;
        internal T endValue, startValue;
        private bool _valuesSet;

        /// <summary>Optional: turns the captured start and the given end into the real end (e.g. shortest rotation).</summary>
        internal Func<T, T, T> fixEnd;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            _getter = getter;
            _setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            _lerp = lerp;
            _add = add;
        }

        internal override void Startup()
        {
            if (_valuesSet) return;
            _valuesSet = true;
            startValue = _getter();
            if (isRelative) endValue = _add(startValue, endValue);
            if (fixEnd != null) endValue = fixEnd(startValue, endValue);
        }

        internal override void SetFrom(bool relative)
        {
            var current = _getter();
            startValue = relative ? _add(current, endValue) : endValue;
            endValue = current;
            _valuesSet = true;
            if (target is UnityEngine.Object o && o == null) return;
            _setter(startValue);
        }

        internal override void ApplyAt(float p, int loop)
        {
            _setter(_lerp(startValue, endValue, Eased(p)));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _children = new List<Tween>();
        private readonly List<float> _starts = new List<float>();
        private float _lastStart;
        private float _lastLocal;
        private int _lastLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Add(Tween t, float start)
        {
            if (!active || t == null || t.parent != null) return;
            t.parent = this;
            TweenManager.Remove(t);
            _children.Add(t);
            _starts.Add(start);
            _lastStart = start;
            duration = Math.Max(duration, start + t.FullDuration);
        }

        internal float EndTime => duration;

        internal void AddInterval(float interval)
        {
            if (active) duration += interval;
        }

        internal override void ApplyAt(float p, int loop)
        {
            float local = Eased(p) * duration;
            if (loop != _lastLoop && loopType == LoopType.Restart)
            {
                MoveTo(0f, false);
                _lastLocal = 0f;
            }
            _lastLoop = loop;
            MoveTo(local, local >= _lastLocal);
            _lastLocal = local;
        }

        private void MoveTo(float local, bool forward)
        {
            if (forward)
            {
                for (int i = 0; i < _children.Count; i++)
                {
                    var c = _children[i];
                    if (c.active && local >= _starts[i]) c.Goto(local - _starts[i]);
                }
            }
            else
            {
                for (int i = _children.Count - 1; i >= 0; i--)
                {
                    var c = _children[i];
                    if (c.active) c.Goto(Math.Max(0f, local - _starts[i]));
                }
            }
        }

        internal float LastStart => _lastStart;
    }

    /// <summary>Holds the running tweens and ticks them once per frame.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            Tweens.Add(t);
            PlayerLoop.Ticking -= Tick;
            PlayerLoop.Ticking += Tick;
        }

        internal static void Remove(Tween t)
        {
            Tweens.Remove(t);
        }

        internal static ValueTweener<float> Float(object target, DOGetter<float> getter, DOSetter<float> setter,
            float endValue, float duration)
        {
            return Create(target, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        internal static ValueTweener<T> Create<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue,
            float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            var t = new ValueTweener<T>(getter, setter, endValue, duration, lerp, add) {target = target};
            Add(t);
            return t;
        }

        internal static int ForTarget(object target, Action<Tween> action, bool all = false)
        {
            int count = 0;
            foreach (var t in Tweens.ToArray())
            {
                // Every active matching tween is counted, whether or not the action changed it, so
                // pausing a tween that is already paused still adds to the result. The library
                // counts only the tweens it actually paused or played.
                if (!t.active || (!all && !Equals(t.target, target))) continue;
                action(t);
                count++;
            }
            return count;
        }

        private static void Tick()
        {
            foreach (var t in Tweens.ToArray())
            {
                if (!t.active || !t.isPlaying || t.parent != null) continue;
                try
                {
                    t.Tick(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogError("DOTween: a tween's setter or callback threw, the tween is killed: " + e);
                    t.Kill();
                }
            }
            Tweens.RemoveAll(t => !t.active);
        }
    }
}
