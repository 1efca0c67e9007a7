// Stand-in for the Unity engine (UnityEngine): Coroutine and the yield instructions a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {

        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Waiting;      // what the coroutine waits on (null: the next frame)
        internal double m_ResumeTime;   // for WaitForSeconds
        internal int m_YieldFrame;
        internal bool m_Done;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction {

        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {

        public abstract bool keepWaiting { get; }

        public object Current {
            get { return null; }
        }

        public bool MoveNext() {
            return keepWaiting;
        }

        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {

        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) {
            m_Predicate = predicate;
        }

        public override bool keepWaiting {
            get { return !m_Predicate(); }
        }
    }

    /// <summary>
    /// A background operation (scene load/unload, web request); a coroutine yielding it waits until isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction {

        internal bool m_Done;

        internal virtual bool Done {
            get { return m_Done; }
        }

        public bool isDone {
            get { return Done; }
        }
    }
}
