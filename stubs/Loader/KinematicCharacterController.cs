// Stand-in for KinematicCharacterController, the game's character motor library: the collidable
// layers, capsule and forced moves that PatrickMod calls. RoR2.CharacterMotor does the moving.
using System.Linq;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public CapsuleCollider Capsule;
        public int CollidableLayers = ~0;

        private void Awake() { if (!Capsule) Capsule = GetComponent<CapsuleCollider>(); RebuildCollidableLayers(); }

        /// <summary>The layers a body on this layer collides with: the world and every body layer.</summary>
        public void RebuildCollidableLayers() =>
            CollidableLayers = RoR2.LayerIndex.world.mask | RoR2.LayerIndex.playerBody.mask | RoR2.LayerIndex.enemyBody.mask;

        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true) => transform.rotation = rotation;
        public void ForceUnground(float time = 0.1f) { var motor = GetComponent<RoR2.CharacterMotor>(); if (motor) motor.Unground(time); }
    }
}
