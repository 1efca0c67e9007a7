using UnityEngine;

/// <summary>
/// The arrow pointing at the local player's health bar: Play bobs it up and down until its object
/// is hidden, which puts it back in place.
/// </summary>
public class AnimationArrow : MonoBehaviour {

    [SerializeField] private float height = 10f;
    [SerializeField] private float bouncesPerSecond = 2f;

    private Vector3 _startPosition;
    private float _time;
    private bool _isPlaying;

    public void Play() {
        if(!_isPlaying) {
            _startPosition = transform.localPosition;
        }
        _isPlaying = true;
        _time = 0f;
    }

    private void Update() {
        if(!_isPlaying) {
            return;
        }

        _time += Time.deltaTime;
        transform.localPosition = _startPosition + Vector3.up * height * Mathf.Abs(Mathf.Sin(_time * bouncesPerSecond * Mathf.PI));
    }

    private void OnDisable() {
        if(_isPlaying) {
            transform.localPosition = _startPosition;
            _isPlaying = false;
        }
    }
}
