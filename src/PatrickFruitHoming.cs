/*
 * Bends a projectile's flight toward its ProjectileTargetComponent's target by adding, every
 * physics step, the acceleration that PatrickSkillHelpers.HomingAcceleration returns.
 */
using PatrickMod.Survivors.Patrick.Components;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick
{
    // Server-side homing: each physics step the projectile is accelerated toward the
    // target held by its ProjectileTargetComponent.
    [RequireComponent(typeof(Rigidbody))]
    public class PatrickFruitHoming : MonoBehaviour
    {
        private Rigidbody body;
        private ProjectileTargetComponent targetComponent;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
            targetComponent = GetComponent<ProjectileTargetComponent>();
        }

        private void FixedUpdate()
        {
            // Clients do nothing here, and with no locked target the projectile keeps its plain
            // flight.
            if (!NetworkServer.active || !body || !targetComponent || !targetComponent.target) return;
            // Gravity goes in as a positive magnitude, so a gravity y of -20 passes 20.
            Vector3 accel = PatrickSkillHelpers.HomingAcceleration(body.position, body.velocity, targetComponent.target.gameObject, -Physics.gravity.y);
            body.AddForce(accel, ForceMode.Acceleration);
        }
    }
}
