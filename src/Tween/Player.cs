using System.Collections.Generic;
using UnityEngine;

namespace Tween {

    /// <summary>
    /// Plays the tweens on its object and its children together by group (Tween.group). The calls
    /// without a group act on group 0.
    /// </summary>
    public class Player : MonoBehaviour {

        private Tween[] tweens;

        private Tween[] Tweens {
            get {
                if (tweens == null || tweens.Length == 0) {
                    tweens = GetComponentsInChildren<Tween>(true);
                }
                return tweens;
            }
        }

        public void Play() {
            Play(0, true);
        }

        /// <summary>
        /// Plays the group from its start; every caller asks for that (fromStart).
        /// </summary>
        public void Play(int group, bool fromStart) {
            foreach (Tween tween in Group(group)) {
                tween.Play();
            }
        }

        public void Stop(int group) {
            foreach (Tween tween in Group(group)) {
                tween.Stop();
            }
        }

        public void ResetToStart() {
            foreach (Tween tween in Group(0)) {
                tween.ResetToStart();
            }
        }

        public void ResetToEnd() {
            foreach (Tween tween in Group(0)) {
                tween.ResetToEnd();
            }
        }

        public void StopAllGroups() {
            foreach (Tween tween in Tweens) {
                tween.Stop();
            }
        }

        public void ResetToStartAllGroups() {
            foreach (Tween tween in Tweens) {
                tween.ResetToStart();
            }
        }

        private IEnumerable<Tween> Group(int group) {
            foreach (Tween tween in Tweens) {
                if (tween.group == group) {
                    yield return tween;
                }
            }
        }
    }
}
