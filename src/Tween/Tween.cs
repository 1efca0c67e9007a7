using System;
using UnityEngine;

namespace Tween {

    /// <summary>
    /// Base of the tweens: moves a value from its start (0) to its end (1) over duration seconds of
    /// frame time, after delay, shaped by curve. Once stops at the end; Loop starts again from the
    /// start. onEventFinished is raised at the end of every pass.
    /// </summary>
    public abstract class Tween : MonoBehaviour {

        public enum Style {
            Once,
            Loop
        }

        public Style style = Style.Once;
        public float duration = 1f;
        public float delay = 0f;
        public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // The Player group this tween belongs to.
        public int group = 0;

        public event Action onEventFinished = delegate { };

        public bool isRunning { get; private set; }

        private float progress;
        private float delayLeft;

        /// <summary>
        /// Plays from the start.
        /// </summary>
        public void Play() {
            ResetToStart();
            PlayForward();
        }

        /// <summary>
        /// Plays on from where the tween stands; a tween standing at its end plays again from the start.
        /// </summary>
        public void PlayForward() {
            if (progress >= 1f) {
                SetProgress(0f);
            }
            delayLeft = delay;
            isRunning = true;
        }

        /// <summary>
        /// Stops where it stands.
        /// </summary>
        public void Stop() {
            isRunning = false;
        }

        public void ResetToStart() {
            SetProgress(0f);
        }

        public void ResetToEnd() {
            SetProgress(1f);
        }

        protected void Update() {
            if (!isRunning) {
                return;
            }
            if (delayLeft > 0f) {
                delayLeft -= Time.deltaTime;
                return;
            }

            float next = progress + (duration > 0f ? Time.deltaTime / duration : 1f);
            if (next < 1f) {
                SetProgress(next);
                return;
            }
            if (style == Style.Loop) {
                SetProgress(Mathf.Repeat(next, 1f));
            } else {
                isRunning = false;
                SetProgress(1f);
            }
            onEventFinished();
        }

        private void SetProgress(float value) {
            progress = value;
            Apply(curve != null ? curve.Evaluate(value) : value);
        }

        /// <summary>
        /// Sets the animated value; factor 0 is the start value, 1 the end value.
        /// </summary>
        protected abstract void Apply(float factor);
    }
}
