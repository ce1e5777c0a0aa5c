/*
 * Spawns a ring of server-owned healing pickups that burst outward and cannot be collected until
 * they have flown for a moment. Spawn instantiates each orb, sets its team and healing, launches
 * its rigidbody, and records the launch on this component. Awake switches off attraction and
 * pickup triggers. FixedUpdate switches them back on after 0.65 s and removes the orb after 10 s.
 * Everything runs only on the server.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.Components {
    public class PatrickFruitHealOrbs : MonoBehaviour {
        float age;
        Vector3 launchVelocity;
        Rigidbody launchBody;
        GravitatePickup[] attraction;
        Collider[] pickupTriggers;

        /// <summary>
        /// Awake runs inside Instantiate, before Spawn assigns launchBody. Start runs after Spawn
        /// has filled launchBody and launchVelocity, so it can apply the launch velocity again.
        /// </summary>
        void Start() {
            if (NetworkServer.active && launchBody) {
                launchBody.velocity = launchVelocity;
            }
        }

        void Awake() {
            if (!NetworkServer.active) {
                return;
            }
            attraction = GetComponentsInChildren<GravitatePickup>(true);
            foreach (var gravitate in attraction) {
                gravitate.enabled = false;
            }
            // Only triggers that are enabled now are collected, so triggers the prefab ships
            // disabled stay disabled when the pickup is armed.
            pickupTriggers = System.Array.FindAll(GetComponentsInChildren<Collider>(true), c => c.isTrigger && c.enabled);
            foreach (var trigger in pickupTriggers) {
                trigger.enabled = false;
            }
        }

        void FixedUpdate() {
            if (!NetworkServer.active) {
                return;
            }
            age += Time.fixedDeltaTime;
            // Setting attraction to null afterwards makes this a one-time switch. On clients
            // attraction is never filled, and they return early anyway.
            if (age >= 0.65f && attraction != null) {
                foreach (var gravitate in attraction) {
                    if (gravitate) {
                        gravitate.enabled = true;
                    }
                }
                foreach (var trigger in pickupTriggers) {
                    if (trigger) {
                        trigger.enabled = true;
                    }
                }
                attraction = null;
            }
            if (age >= 10f) {
                NetworkServer.Destroy(gameObject);
            }
        }

        public static void Spawn(Vector3 position, TeamIndex team) {
            if (!NetworkServer.active || !PatrickAssets.fruitHealOrbPrefab) {
                return;
            }
            // The integer overload excludes the upper bound, so 3 to 5 orbs spawn. They are spaced
            // evenly from a random start angle. For example, 4 orbs sit 90 degrees apart.
            int count = Random.Range(3, 6);
            float start = Random.Range(0f, Mathf.PI * 2f);
            for (int i = 0; i < count; i++) {
                float angle = start + i * Mathf.PI * 2f / count;
                var direction = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                var origin = position + Vector3.up * 0.5f + direction * 0.15f;
                var orb = Object.Instantiate(PatrickAssets.fruitHealOrbPrefab, origin, Quaternion.identity);
                foreach (var teamFilter in orb.GetComponentsInChildren<TeamFilter>(true)) {
                    teamFilter.teamIndex = team;
                }
                var pickup = orb.GetComponentInChildren<HealthPickup>(true);
                // Each orb restores 5 percent through fractional healing and gives no flat amount.
                pickup.flatHealing = 0f;
                pickup.fractionalHealing = 0.05f;
                var body = orb.GetComponentInChildren<Rigidbody>(true);
                if (body) {
                    // The launch is 5 to 7 units per second outward plus 1.8 to 2.4 upward.
                    // Rotation is frozen so the orb does not tumble on landing.
                    var velocity = direction * Random.Range(5f, 7f) + Vector3.up * Random.Range(1.8f, 2.4f);
                    body.isKinematic = false;
                    body.useGravity = true;
                    body.drag = 0.1f;
                    body.constraints = RigidbodyConstraints.FreezeRotation;
                    body.velocity = velocity;
                    var healOrbs = orb.GetComponent<PatrickFruitHealOrbs>();
                    healOrbs.launchBody = body;
                    healOrbs.launchVelocity = velocity;
                }
                NetworkServer.Spawn(orb);
            }
        }
    }
}
