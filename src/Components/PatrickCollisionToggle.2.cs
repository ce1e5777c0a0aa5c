using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using KinematicCharacterController;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// refcounted body-to-body collision ignore for the carried enemy.
    /// the rebuild always happens in this MonoBehaviour's FixedUpdate. restore waits until
    /// requests hit zero AND there's no body capsule overlap (or the restore delay runs out)
    /// </summary>
    public class PatrickCollisionToggle : MonoBehaviour
    {
        private const float maxRestoreDelay = 2f;

        private static int BodyMask
        {
            get { return (1 << LayerIndex.playerBody.intVal) | (1 << LayerIndex.enemyBody.intVal); }
        }

        private CharacterMotor motor;
        private int requests;
        private bool ignoring;
        private float pendingTime;
        private readonly Collider[] overlapBuffer = new Collider[16];

        public static void Acquire(CharacterMotor characterMotor)
        {
            if (!characterMotor || !characterMotor.Motor)
            {
                return;
            }

            PatrickCollisionToggle toggle = characterMotor.GetComponent<PatrickCollisionToggle>();
            if (!toggle)
            {
                toggle = characterMotor.gameObject.AddComponent<PatrickCollisionToggle>();
                toggle.motor = characterMotor;
            }

            toggle.requests++;
            toggle.pendingTime = 0f;

            if (!toggle.ignoring)
            {
                toggle.motor.Motor.CollidableLayers &= ~BodyMask;
                toggle.ignoring = true;
            }
        }

        public static void Release(CharacterMotor characterMotor)
        {
            if (!characterMotor)
            {
                return;
            }

            PatrickCollisionToggle toggle = characterMotor.GetComponent<PatrickCollisionToggle>();
            if (toggle && toggle.requests > 0)
            {
                toggle.requests--;
            }
        }

        private void FixedUpdate()
        {
            if (!ignoring || requests > 0 || !motor || !motor.Motor)
            {
                return;
            }

            pendingTime += Time.fixedDeltaTime;

            if (pendingTime < maxRestoreDelay && OverlapsAnyBody())
            {
                return;
            }

            motor.Motor.RebuildCollidableLayers();
            ignoring = false;
        }

        // does our (slightly inflated) capsule intersect ANY body collider? includes the carried enemy itself
        // which sits within a couple inches of us so the inflation is what makes it count
        private bool OverlapsAnyBody()
        {
            CapsuleCollider capsule = motor.Motor.Capsule;
            if (!capsule)
            {
                return false;
            }
            Transform t = capsule.transform;
            Vector3 center = t.TransformPoint(capsule.center);
            float radius = capsule.radius * 1.05f;
            float halfSegment = Mathf.Max(0f, capsule.height * 0.5f - capsule.radius);
            Vector3 up = t.up * halfSegment;
            int count = Physics.OverlapCapsuleNonAlloc(center + up, center - up, radius, overlapBuffer, BodyMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                if (overlapBuffer[i] && overlapBuffer[i] != capsule)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnDisable()
        {
            if (ignoring && motor && motor.Motor)
            {
                motor.Motor.RebuildCollidableLayers();
            }
            ignoring = false;
            requests = 0;
        }
    }
}
