// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events and the UI
// parts of UnityEngine): Text, Image, Button, Selectable, CanvasGroup, Sprite and UnityEvent. Nothing is
// drawn; the components hold the state the scripts set and read.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent {

        [NonSerialized] private readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }

        public void Invoke() {
            foreach(UnityAction call in m_Calls.ToArray()) {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> {

        [NonSerialized] private readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }
        public void RemoveAllListeners() { m_Calls.Clear(); }

        public void Invoke(T0 arg0) {
            foreach(UnityAction<T0> call in m_Calls.ToArray()) {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems {

    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine {

    public class Sprite : Object {

        /// <summary>A blank placeholder sprite (the stand-in loads no textures).</summary>
        public Sprite() { }

        public Rect rect { get; set; }
    }

    public sealed class CanvasGroup : Behaviour {

        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI {

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {

        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic {

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;

        public virtual string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }
    }

    public class Image : Graphic {

        public enum Type {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float fillAmount {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        /// <summary>Sizes the rect to the sprite's size.</summary>
        public void SetNativeSize() {
            if(m_Sprite != null && rectTransform != null) {
                rectTransform.sizeDelta = m_Sprite.rect.size;
            }
        }
    }

    public class Selectable : UIBehaviour {

        [SerializeField] private bool m_Interactable = true;

        public bool interactable {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable {

        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }
}
