using UnityEngine;
using UnityEngine.UI;

namespace Tween {

    /// <summary>
    /// Fades the object's CanvasGroup, or without one its Graphic, from "from" to "to".
    /// </summary>
    public class Alpha : Tween {

        public float from = 0f;
        public float to = 1f;

        protected override void Apply(float factor) {
            float alpha = from + (to - from) * factor;
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null) {
                canvasGroup.alpha = alpha;
                return;
            }
            Graphic graphic = GetComponent<Graphic>();
            UnityEngine.Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
    }
}
