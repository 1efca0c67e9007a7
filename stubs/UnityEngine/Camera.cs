// Stand-in for the Unity engine (UnityEngine): Camera, a simple camera that takes its position and rotation
// from its transform and projects in perspective (fieldOfView, vertical). Nothing is rendered.
using System;

namespace UnityEngine {

    public sealed class Camera : Behaviour {

        public float fieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main {
            get {
                foreach(Object o in Core.LiveObjects(typeof(Camera))) {
                    Camera camera = (Camera)o;
                    if(camera.enabled && camera.CompareTag("MainCamera")) {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int pixelWidth {
            get { return Screen.width; }
        }

        public int pixelHeight {
            get { return Screen.height; }
        }

        public float aspect {
            get { return pixelWidth / (float)pixelHeight; }
        }

        // half the view height at distance z along the camera's forward
        private float HalfHeight(float z) {
            return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeight(local.z);
            if(halfHeight == 0f) {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(0.5f + local.x / (halfHeight * aspect) * 0.5f, 0.5f + local.y / halfHeight * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float halfHeight = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }
}
