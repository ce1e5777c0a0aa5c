/*
 * A reference-counted collision override for a character motor. The first Acquire clears the body
 * layers from the kinematic motor's collidable layers, and Release only decrements the count.
 * FixedUpdate restores the layers once the count is zero and the capsule no longer overlaps a
 * body, or once a time limit has passed. Releases beyond zero are ignored.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// Removes the two shared body layers from Patrick's own movement collider while at least one
    /// request is held, so other bodies pass straight through him.
    /// </summary>
    public class PatrickCollisionToggle : MonoBehaviour
    {
        /// <summary>
        /// Seconds after the last release during which restoration waits for overlaps to clear;
        /// after this, the layers are rebuilt even while overlapping.
        /// </summary>
        private const float maxRestoreDelay = 2f;

        private CharacterMotor motor;
        /// <summary>
        /// Number of outstanding Acquire calls; restoration is considered only when it is zero.
        /// </summary>
        private int requests;
        private bool ignoring;
        /// <summary>
        /// Time accumulated while requests sit at zero; Acquire resets it so every new request
        /// restarts the full window.
        /// </summary>
        private float pendingTime;
        /// <summary>
        /// Buffer for the non-allocating overlap query; at most 16 hits are reported, and one hit
        /// is enough to defer restoration.
        /// </summary>
        private readonly Collider[] overlapBuffer = new Collider[16];

        // Player and enemy body layers. Other layers, including the world, are intentionally kept.
        private static int BodyMask => 1 << LayerIndex.playerBody.intVal | 1 << LayerIndex.enemyBody.intVal;

        public static void Acquire(CharacterMotor characterMotor)
        {
            if (!characterMotor || !characterMotor.Motor) return;
            PatrickCollisionToggle toggle = characterMotor.GetComponent<PatrickCollisionToggle>();
            // The component is added on first use and records the motor that later checks and
            // restores operate on.
            if (!toggle)
            {
                toggle = characterMotor.gameObject.AddComponent<PatrickCollisionToggle>();
                toggle.motor = characterMotor;
            }
            toggle.requests++;
            toggle.pendingTime = 0f;
            // Only the first active request changes the layers; later requests only raise the
            // count.
            if (!toggle.ignoring)
            {
                toggle.motor.Motor.CollidableLayers &= ~BodyMask;
                toggle.ignoring = true;
            }
        }

        public static void Release(CharacterMotor characterMotor)
        {
            if (!characterMotor) return;
            PatrickCollisionToggle toggle = characterMotor.GetComponent<PatrickCollisionToggle>();
            if (toggle && toggle.requests > 0) toggle.requests--;
        }

        private void FixedUpdate()
        {
            if (!ignoring || requests > 0 || !motor || !motor.Motor) return;
            pendingTime += Time.fixedDeltaTime;
            // Never pop a collider back inside another body. Keep deferring a normal overlap, but after
            // the safety window force restoration (for example Patrick was knocked back into an enemy).
            if (pendingTime < maxRestoreDelay && OverlapsAnyBody()) return;
            motor.Motor.RebuildCollidableLayers();
            ignoring = false;
        }

        private bool OverlapsAnyBody()
        {
            CapsuleCollider capsule = motor.Motor.Capsule;
            if (!capsule) return false;
            Transform t = capsule.transform;
            Vector3 center = t.TransformPoint(capsule.center);
            float radius = capsule.radius * 1.05f; // small expansion also catches a body resting exactly against the capsule
            // Capsule endpoints are the sphere centres, half the height minus the radius from the
            // centre along the up axis; for example, height 2 and radius 0.5 put them 0.5 above
            // and below.
            float halfSegment = Mathf.Max(0f, capsule.height * 0.5f - capsule.radius);
            Vector3 axis = t.up * halfSegment;
            int count = Physics.OverlapCapsuleNonAlloc(center + axis, center - axis, radius, overlapBuffer, BodyMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
                if (overlapBuffer[i] && overlapBuffer[i] != capsule) return true;
            return false;
        }

        private void OnDisable()
        {
            // Disabling restores the layers at once, without the overlap check, and drops all
            // requests.
            if (ignoring && motor && motor.Motor) motor.Motor.RebuildCollidableLayers();
            ignoring = false;
            requests = 0;
        }
    }
}
