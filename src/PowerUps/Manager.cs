using System.Collections.Generic;
using UnityEngine;

namespace PowerUps {

    /// <summary>
    /// The arena's power-ups are the objects under its "PowerUps" child. ResetData puts each one
    /// back as the arena scene placed it: where it stood and whether it was shown.
    /// </summary>
    public class Manager : Singleton<Manager> {

        private Arena _arena;
        private readonly List<Transform> _powerUps = new List<Transform>();
        private readonly List<Vector3> _startPositions = new List<Vector3>();
        private readonly List<Quaternion> _startRotations = new List<Quaternion>();
        private readonly List<bool> _startActive = new List<bool>();

        public void ResetData() {
            Collect();
            for(int i = 0; i < _powerUps.Count; i++) {
                _powerUps[i].localPosition = _startPositions[i];
                _powerUps[i].localRotation = _startRotations[i];
                _powerUps[i].gameObject.SetActive(_startActive[i]);
            }
        }

        /// <summary>
        /// Reads the power-ups of the arena GameMaster holds, once per loaded arena.
        /// </summary>
        private void Collect() {
            Arena arena = Singleton<GameMaster>.Instance.arena;
            if(arena != null && arena == _arena) {
                return;
            }

            _arena = arena;
            _powerUps.Clear();
            _startPositions.Clear();
            _startRotations.Clear();
            _startActive.Clear();
            Transform root = arena != null ? arena.transform.Find("PowerUps") : null;
            if(root == null) {
                return;
            }

            for(int i = 0; i < root.childCount; i++) {
                Transform powerUp = root.GetChild(i);
                _powerUps.Add(powerUp);
                _startPositions.Add(powerUp.localPosition);
                _startRotations.Add(powerUp.localRotation);
                _startActive.Add(powerUp.gameObject.activeSelf);
            }
        }
    }
}
