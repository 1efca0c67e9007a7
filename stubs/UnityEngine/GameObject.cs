// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components, with activation,
// tags and the static Find calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public sealed class GameObject : Object {

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal SceneData m_Scene;
        internal string m_Tag = "Untagged";

        public GameObject(string name) {
            this.name = name;
            Core.RegisterGameObject(this);
            AttachComponent(new Transform());
        }

        public GameObject(string name, params Type[] components) : this(name) {
            foreach(Type type in components) {
                AddComponent(type);
            }
        }

        // Used by Instantiate: the copy gets its transform and components without any lifecycle call.
        internal GameObject(string name, Transform transform) {
            this.name = name;
            Core.RegisterGameObject(this);
            AttachComponent(transform);
        }

        internal void AttachComponent(Component component) {
            component.m_GameObject = this;
            if(component is Transform) {
                m_Transform = (Transform)component;
                if(m_Components.Count > 0 && m_Components[0] is Transform) {
                    m_Components[0] = component;
                } else {
                    m_Components.Insert(0, component);
                }
                return;
            }
            m_Components.Add(component);
            if(component is MonoBehaviour && !m_IsAsset) {
                Core.behaviours.Add((MonoBehaviour)component);
            }
        }

        public Transform transform {
            get { return m_Transform; }
        }

        internal GameObject Root {
            get {
                Transform t = m_Transform;
                while(t.m_Parent != null) {
                    t = t.m_Parent;
                }
                return t.gameObject;
            }
        }

        public string tag {
            get { return m_Tag; }
            set {
                if(!Core.IsTagDefined(value)) {
                    throw new UnityException("Tag: " + value + " is not defined.");
                }
                m_Tag = value;
            }
        }

        public bool CompareTag(string tag) {
            return m_Tag == tag;
        }

        // ---------------------------------------------------------------- activation

        public bool activeSelf {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy {
            get {
                if(m_Destroyed || m_IsAsset) {
                    return false;
                }
                for(Transform t = m_Transform; t != null; t = t.m_Parent) {
                    if(!t.gameObject.m_ActiveSelf) {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value) {
            if(m_ActiveSelf == value) {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if(was != activeInHierarchy) {
                Core.RefreshTree(this);
            }
        }

        // ---------------------------------------------------------------- components

        public T GetComponent<T>() {
            foreach(Component c in m_Components) {
                if(c is T) {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach(Component c in m_Components) {
                if(type.IsInstanceOfType(c)) {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() {
            List<T> result = new List<T>();
            foreach(Component c in m_Components) {
                if(c is T) {
                    result.Add((T)(object)c);
                }
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result) {
            if(!includeInactive && !go.activeInHierarchy) {
                return;
            }
            foreach(Component c in go.m_Components) {
                if(c is T) {
                    result.Add((T)(object)c);
                }
            }
            foreach(Transform child in go.m_Transform.m_Children) {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            if(m_Destroyed) {
                throw new MissingReferenceException("The GameObject has been destroyed but you are still trying to access it.");
            }
            if(!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) {
                Debug.LogError("AddComponent: '" + type.Name + "' is not a non-abstract Component type.");
                return null;
            }
            if(typeof(Transform).IsAssignableFrom(type)) {
                if(type == typeof(RectTransform) && !(m_Transform is RectTransform)) {
                    m_Transform.ReplaceWith(new RectTransform());
                }
                return type.IsInstanceOfType(m_Transform) ? m_Transform : null;
            }
            // Only the first type of each RequireComponent (m_Type0) is added here; Unity also
            // adds the second and third types that the attribute can name.
            foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if(require.m_Type0 != null && GetComponent(require.m_Type0) == null) {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if(component is MonoBehaviour) {
                ((MonoBehaviour)component).RefreshState();
            }
            return component;
        }

        // ---------------------------------------------------------------- find

        public static GameObject Find(string name) {
            // A name is compared whole, so a value such as Parent/Child finds only an object that
            // has exactly that name; Unity's GameObject.Find reads '/' as a path down the
            // hierarchy.
            foreach(GameObject go in Core.ActiveGameObjects()) {
                if(go.name == name) {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            GameObject[] all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) {
            if(!Core.IsTagDefined(tag)) {
                throw new UnityException("Tag: " + tag + " is not defined.");
            }
            List<GameObject> result = new List<GameObject>();
            foreach(GameObject go in Core.ActiveGameObjects()) {
                if(go.m_Tag == tag) {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }
    }

    public class MissingReferenceException : Exception {

        public MissingReferenceException(string message) : base(message) { }
    }
}
