// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world position / rotation /
// scale) and RectTransform (the UI variant with a size).
using System.Collections.Generic;

namespace UnityEngine {

    public class Transform : Component {

        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        // ---------------------------------------------------------------- hierarchy

        public Transform parent {
            get { return m_Parent; }
        }

        public void SetParent(Transform newParent) {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            if(newParent == m_Parent) {
                return;
            }
            for(Transform t = newParent; t != null; t = t.m_Parent) {
                if(t == this) {
                    Debug.LogError("SetParent: a transform cannot be parented to itself or a child of it.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if(m_Parent != null) {
                gameObject.m_Scene = gameObject.Root.m_Scene;
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = newParent;
            if(newParent != null) {
                newParent.m_Children.Add(this);
            }
            if(worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            if(wasActive != gameObject.activeInHierarchy) {
                Core.RefreshTree(gameObject);
            }
        }

        // Turns this Transform into the given one (Transform -> RectTransform), keeping place and children.
        internal void ReplaceWith(Transform other) {
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent;
            if(m_Parent != null) {
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = other;
            }
            foreach(Transform child in m_Children) {
                child.m_Parent = other;
                other.m_Children.Add(child);
            }
            m_Children.Clear();
            m_Parent = null;
            gameObject.AttachComponent(other);
            m_Destroyed = true;
        }

        public Transform Find(string n) {
            Transform current = this;
            foreach(string part in n.Split('/')) {
                Transform next = null;
                foreach(Transform child in current.m_Children) {
                    if(child.gameObject.name == part) {
                        next = child;
                        break;
                    }
                }
                if(next == null) {
                    return null;
                }
                current = next;
            }
            return current;
        }

        // ---------------------------------------------------------------- local and world values

        public Vector3 localPosition {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localScale {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
        }

        /// <summary>
        /// This sum multiplies local scales axis by axis up the chain and ignores rotations. Unity
        /// works lossyScale out from the world matrix, so the two differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale {
            get {
                Vector3 s = m_LocalScale;
                for(Transform t = m_Parent; t != null; t = t.m_Parent) {
                    s = Vector3.Scale(s, t.m_LocalScale);
                }
                return s;
            }
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 point) {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, point) + m_LocalPosition;
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 p = (m_Parent == null ? point : m_Parent.InverseTransformPoint(point)) - m_LocalPosition;
            p = Quaternion.Inverse(m_LocalRotation) * p;
            return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
        }

        public void Rotate(Vector3 eulers) {
            m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        }

        private static float Div(float a, float b) {
            return b == 0f ? 0f : a / b;
        }
    }

    /// <summary>
    /// The transform of a UI element. anchoredPosition is the x/y of localPosition (anchors at the parent's
    /// centre); the rect is sizeDelta around the pivot.
    /// </summary>
    public sealed class RectTransform : Transform {

        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Rect rect {
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        public Vector2 offsetMax {
            get { return anchoredPosition + new Vector2(m_SizeDelta.x * (1f - m_Pivot.x), m_SizeDelta.y * (1f - m_Pivot.y)); }
        }
    }
}
