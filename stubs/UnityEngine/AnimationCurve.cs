// Stand-in for the Unity engine (UnityEngine): AnimationCurve and Keyframe (cubic Hermite curve through
// keys with in/out tangents, clamped outside the first and last key).
using System;
using System.Collections.Generic;

namespace UnityEngine {

    [Serializable]
    public struct Keyframe {

        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent) {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve {

        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve() : this(new Keyframe[0]) { }

        public AnimationCurve(params Keyframe[] keys) {
            this.keys = keys;
        }

        public Keyframe[] keys {
            get { return (Keyframe[])m_Keys.Clone(); }
            set {
                List<Keyframe> sorted = new List<Keyframe>(value ?? new Keyframe[0]);
                sorted.Sort((a, b) => a.time.CompareTo(b.time));
                m_Keys = sorted.ToArray();
            }
        }

        /// <summary>
        /// Evaluate in this stub always clamps before the first key and after the last, and has no
        /// tangent weights, whereas Unity's curve follows its preWrapMode and postWrapMode (such as
        /// Loop or PingPong) and Keyframe weights.
        /// </summary>
        public float Evaluate(float time) {
            if(m_Keys.Length == 0) {
                return 0f;
            }
            if(time <= m_Keys[0].time) {
                return m_Keys[0].value;
            }
            Keyframe last = m_Keys[m_Keys.Length - 1];
            if(time >= last.time) {
                return last.value;
            }
            int i = 0;
            while(m_Keys[i + 1].time < time) {
                i++;
            }
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if(float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f) {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
