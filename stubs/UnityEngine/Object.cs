// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with Unity's "fake null"
// (a destroyed object compares equal to null), Instantiate (prefab-like copy), Destroy and the Find calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {

    public class Object {

        private static int nextInstanceId;

        private string m_Name = "";
        private int m_InstanceId = ++nextInstanceId;
        internal bool m_Destroyed;
        internal bool m_BeingDestroyed;

        // Instantiate of an object that is neither a GameObject nor a Component (Sprite, AudioClip ...)
        internal Object CloneAsset() {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceId = ++nextInstanceId;
            return copy;
        }

        public virtual string name {
            // A destroyed object still gives its name here, unlike Unity, which throws when the
            // name of a destroyed object is read.
            get { return m_Name; }
            set { m_Name = value; }
        }

        // ---------------------------------------------------------------- fake null

        private static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if(aNull || bNull) {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            if(other == null) {
                return IsNull(this);
            }
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode() {
            return m_InstanceId;
        }

        public override string ToString() {
            return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        // ---------------------------------------------------------------- instantiate

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            return (T)Core.Instantiate(original, parent);
        }

        // ---------------------------------------------------------------- destroy

        public static void Destroy(Object obj) {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t) {
            if(IsNull(obj)) {
                return;
            }
            Core.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject;
            if(go == null && target is Component) {
                go = ((Component)target).gameObject;
            }
            if(go == null || go.m_IsAsset) {
                return;
            }
            if(go.transform.parent != null) {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_Scene = SceneManager.dontDestroyOnLoadScene;
        }

        // ---------------------------------------------------------------- find

        public static T FindObjectOfType<T>() where T : Object {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type) {
            foreach(Object o in Core.LiveObjects(type)) {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            List<T> result = new List<T>();
            foreach(Object o in Core.LiveObjects(typeof(T))) {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }

    public class UnityException : Exception {

        public UnityException(string message) : base(message) { }
    }
}
