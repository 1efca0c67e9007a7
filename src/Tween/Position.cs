using UnityEngine;

namespace Tween {

    /// <summary>
    /// Moves the object's localPosition from "from" to "to".
    /// </summary>
    public class Position : Tween {

        public Vector3 from;
        public Vector3 to;

        protected override void Apply(float factor) {
            transform.localPosition = from + (to - from) * factor;
        }
    }
}
