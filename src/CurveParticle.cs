/*
 * Adds a curve-shaped vertical offset to the object each frame while a Tween.Position on the same
 * object is running. When that tween finishes, it rerolls the offset strength and the uniform
 * scale for the next run. Start subscribes to the finish event, so the tween component must exist
 * before Start.
 */
using UnityEngine;

public class CurveParticle : MonoBehaviour {

    [SerializeField]
    private AnimationCurve curve;
    private Tween.Position tp;
    private float t;
    private float multiplier = 1f;

    public void Start()
    {
        tp = GetComponent<Tween.Position>();
        tp.onEventFinished += this.OnEventTweenFinished;
        t = 0f;
        multiplier = Random.Range(10f, 150f);
    }

    public void Update()
    {
        if (tp.isRunning)
        {
            t += Time.deltaTime;
            t = Mathf.Clamp(t, 0f, tp.duration);
            // The offset is added to the y already there, so it builds up over frames; a curve
            // value of 0.5 with multiplier 100 adds 50 units in that frame.
            float offset = curve.Evaluate(t / tp.duration) * multiplier;
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + offset, transform.localPosition.z);
        }
    }

    private void OnEventTweenFinished()
    {
        t = 0f;
        multiplier = Random.Range(30f, 100f);
        float randomScale = Random.Range(0.6f, 1f);
        transform.localScale = new Vector3(randomScale, randomScale, randomScale);
    }

}
