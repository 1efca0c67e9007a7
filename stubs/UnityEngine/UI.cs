// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events and the UI
// parts of UnityEngine): Text, Image, Button, Selectable, CanvasGroup, Sprite and UnityAction. Nothing is
// drawn; the components hold the state the scripts set and read.
using UnityEngine.EventSystems;

namespace UnityEngine.Events {

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.EventSystems {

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

        public virtual string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : Graphic {

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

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
    }
}
