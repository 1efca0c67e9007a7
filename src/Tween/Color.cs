using UnityEngine.UI;

namespace Tween {

    /// <summary>
    /// Changes the colour of the object's Graphic from "from" to "to".
    /// </summary>
    public class Color : Tween {

        public UnityEngine.Color from = UnityEngine.Color.white;
        public UnityEngine.Color to = UnityEngine.Color.white;

        protected override void Apply(float factor) {
            GetComponent<Graphic>().color = UnityEngine.Color.Lerp(from, to, factor);
        }
    }
}
