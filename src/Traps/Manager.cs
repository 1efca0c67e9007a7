using System.Collections.Generic;
using UnityEngine;

namespace Traps {

    /// <summary>
    /// The arena's traps are the line colliders under its "Traps" child. While a match runs they
    /// switch on and off every `period` seconds of match time; Reset puts them back as the arena
    /// scene placed them. Master and clients step it on the same fixed frames, so they agree.
    /// </summary>
    public class Manager : Singleton<Manager> {

        [SerializeField] private float period = 3f;

        private Arena _arena;
        private readonly List<LineCollider> _traps = new List<LineCollider>();
        private readonly List<bool> _startEnabled = new List<bool>();
        private float _time;

        public void Reset() {
            Collect();
            for(int i = 0; i < _traps.Count; i++) {
                _traps[i].enabled = _startEnabled[i];
            }
            _time = 0f;
        }

        public void TrapsUpdate(float dt) {
            if(_traps.Count == 0) {
                return;
            }

            _time += dt;
            while(_time >= period) {
                _time -= period;
                for(int i = 0; i < _traps.Count; i++) {
                    _traps[i].enabled = !_traps[i].enabled;
                }
            }
        }

        /// <summary>
        /// Reads the traps of the arena GameMaster holds, once per loaded arena.
        /// </summary>
        private void Collect() {
            Arena arena = Singleton<GameMaster>.Instance.arena;
            if(arena != null && arena == _arena) {
                return;
            }

            _arena = arena;
            _traps.Clear();
            _startEnabled.Clear();
            Transform root = arena != null ? arena.transform.Find("Traps") : null;
            if(root == null) {
                return;
            }

            foreach(LineCollider trap in root.GetComponentsInChildren<LineCollider>(true)) {
                _traps.Add(trap);
                _startEnabled.Add(trap.enabled);
            }
        }
    }
}
