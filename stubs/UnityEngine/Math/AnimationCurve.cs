// Stand-in for the Unity engine: AnimationCurve, keys evaluated with cubic Hermite segments and clamped outside their range.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationCurve
    {
        // Kept sorted by time.
        [JsonProperty]
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve()
        {
        }

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            // Outside the key range this stub always returns the first or last key's value,
            // whatever preWrapMode and postWrapMode hold, unlike Unity, whose Evaluate follows
            // those modes (for example Loop or PingPong).
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            var last = keys[keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            var i = 1;
            while (keys[i].time < time)
            {
                i++;
            }
            var k0 = keys[i - 1];
            var k1 = keys[i];
            var dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
            {
                return k0.value;
            }
            var s = (time - k0.time) / dt;
            var s2 = s * s;
            var s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
