using System.Collections.Generic;
using UnityEngine;

namespace Ai {

    /// <summary>
    /// Drives the offline opponent: every fixed step of a running match it turns its player toward
    /// the nearest opponent.
    /// </summary>
    public class SimplePlayer : MonoBehaviour {

        /// <summary>
        /// Within this many degrees of the heading the target counts as straight ahead.
        /// </summary>
        private const float AheadAngle = 5f;

        private Player _self;
        private Player[] _opponents;

        public void Init(Player self, Player[] opponents) {
            _self = self;
            _opponents = opponents;
        }

        private void FixedUpdate() {
            if(_self == null || !GameStateManager.IsRunning) {
                return;
            }
            SteerToNearest(_self, _opponents);
        }

        /// <summary>
        /// Turns self toward the nearest of players (self excluded); with none it keeps its direction.
        /// </summary>
        public static void SteerToNearest(Player self, IList<Player> players) {
            Player target = Nearest(self, players);
            if(target != null) {
                self.currentMoveDirection = Steer(self, target);
            }
        }

        /// <summary>
        /// The closest of players to self on the arena plane, self excluded; null if none.
        /// </summary>
        private static Player Nearest(Player self, IList<Player> players) {
            Player nearest = null;
            float nearestDistance = float.MaxValue;
            for(int i = 0; i < players.Count; i++) {
                if(players[i] == null || players[i] == self) {
                    continue;
                }

                Vector3 to = players[i].physicsTransform.position - self.physicsTransform.position;
                float distance = to.x * to.x + to.z * to.z;
                if(distance < nearestDistance) {
                    nearest = players[i];
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        /// <summary>
        /// The turn that brings self's heading toward target, seen from above: Left (counter-
        /// clockwise) when the target is on the left, Right when on the right, None when ahead.
        /// </summary>
        private static Player.MoveDirection Steer(Player self, Player target) {
            Vector3 forward = self.physicsTransform.forward;
            Vector3 to = target.physicsTransform.position - self.physicsTransform.position;
            float cross = forward.x * to.z - forward.z * to.x;
            float dot = forward.x * to.x + forward.z * to.z;
            float angle = Mathf.Atan2(cross, dot) * Mathf.Rad2Deg;

            if(Mathf.Abs(angle) <= AheadAngle) {
                return Player.MoveDirection.None;
            }
            return angle > 0f ? Player.MoveDirection.Left : Player.MoveDirection.Right;
        }
    }
}
