using UnityEngine;

/// <summary>
/// On the arena's game camera: ZoomOut glides the camera from where it is to a point (position and
/// rotation) over `duration` seconds, easing in and out.
/// </summary>
public class CameraZoom : MonoBehaviour {

    [SerializeField] private float duration = 1.5f;

    private Transform _target;
    private Vector3 _startPosition;
    private Quaternion _startRotation;
    private float _time;

    public void ZoomOut(Transform point) {
        _target = point;
        _startPosition = transform.position;
        _startRotation = transform.rotation;
        _time = 0f;
    }

    private void Update() {
        if(_target == null) {
            return;
        }

        _time += Time.deltaTime;
        float t = Mathf.Clamp01(_time / duration);
        t = t * t * (3f - 2f * t);
        transform.position = Vector3.Lerp(_startPosition, _target.position, t);
        transform.rotation = Quaternion.Slerp(_startRotation, _target.rotation, t);

        if(_time >= duration) {
            _target = null;
        }
    }
}
