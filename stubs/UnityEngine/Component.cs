// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour, with the script
// lifecycle state (Awake/OnEnable/OnDisable) and coroutines.
using System;
using System.Collections;

namespace UnityEngine {

    public class Component : Object {

        internal GameObject m_GameObject;

        public GameObject gameObject {
            get { return m_GameObject; }
        }

        public Transform transform {
            get { return m_GameObject == null ? null : m_GameObject.transform; }
        }

        public override string name {
            get { return m_GameObject == null ? base.name : m_GameObject.name; }
            set {
                if(m_GameObject == null) {
                    base.name = value;
                } else {
                    m_GameObject.name = value;
                }
            }
        }

        public bool CompareTag(string tag) {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>() {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>() {
            return m_GameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component {

        private bool m_Enabled = true;

        public bool enabled {
            get { return m_Enabled; }
            set {
                if(m_Enabled == value) {
                    return;
                }
                m_Enabled = value;
                if(this is MonoBehaviour) {
                    ((MonoBehaviour)this).RefreshState();
                }
            }
        }

        internal void SetEnabledSilently(bool value) {
            m_Enabled = value;
        }
    }

    public class MonoBehaviour : Behaviour {

        internal bool m_Awoken;
        internal bool m_AwakePending;
        internal bool m_EnabledState;   // OnEnable was sent and OnDisable not yet
        internal bool m_Started;

        /// <summary>
        /// Brings the lifecycle in line with enabled / activeInHierarchy: Awake the first time the
        /// object is active (deferred while a scene is built or a copy is made), OnEnable / OnDisable
        /// on changes, coroutines stopped when the object goes inactive.
        /// </summary>
        internal void RefreshState() {
            if(m_Destroyed || m_GameObject == null || m_GameObject.m_IsAsset) {
                return;
            }
            if(!m_GameObject.activeInHierarchy) {
                if(m_EnabledState) {
                    m_EnabledState = false;
                    Core.SendMessage(this, "OnDisable");
                }
                Core.StopCoroutines(this);
                return;
            }
            if(!m_Awoken) {
                if(Core.deferDepth > 0) {
                    if(!m_AwakePending) {
                        m_AwakePending = true;
                        Core.pendingAwake.Add(this);
                    }
                    return;
                }
                m_Awoken = true;
                m_AwakePending = false;
                Core.SendMessage(this, "Awake");
                if(m_Destroyed || !m_GameObject.activeInHierarchy) {
                    return;
                }
            }
            if(enabled && !m_EnabledState) {
                m_EnabledState = true;
                Core.SendMessage(this, "OnEnable");
            } else if(!enabled && m_EnabledState) {
                m_EnabledState = false;
                Core.SendMessage(this, "OnDisable");
            }
        }

        public static void print(object message) {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if(routine == null) {
                throw new NullReferenceException("routine is null");
            }
            if(m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Core.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) {
            if(routine != null) {
                routine.m_Done = true;
            }
        }
    }
}
