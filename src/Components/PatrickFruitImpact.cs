/*
 * Server-side impact logic for a thrown fruit projectile in two variants: healing and freezing
 * (freezy). Each physics step sweeps a sphere from the last position through one step ahead of the
 * body. The engine's impact callback can also trigger it. Both paths lead to Detonate, which fires
 * a blast, freezes damaged enemies (freezy) or heals nearby allies (healing), and drops heal orbs
 * when a healing fruit damaged no enemy. The detonated flag makes sure only the first trigger
 * counts.
 */
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.Components {
    [RequireComponent(typeof(ProjectileController), typeof(ProjectileDamage), typeof(Rigidbody))]
    public class PatrickFruitImpact : MonoBehaviour, IProjectileImpactBehavior {
        public bool freezy;
        ProjectileController projectile;
        ProjectileDamage damage;
        Rigidbody body;
        bool detonated;
        float age;
        /// <summary>
        /// Position from the previous physics step; it is the start of the next sweep.
        /// </summary>
        Vector3 previous;

        void Awake() {
            projectile = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            body = GetComponent<Rigidbody>();
            previous = transform.position;
        }

        void FixedUpdate() {
            if (!NetworkServer.active || detonated) {
                return;
            }
            age += Time.fixedDeltaTime;
            // A fruit that never hits anything is removed after 15 s.
            if (age >= PatrickStaticValues.fruitLifetime) {
                NetworkServer.Destroy(gameObject);
                return;
            }
            var current = body.position;
            // The sweep runs from the last position to one step ahead of the current one. For
            // example, with previous at 0, current at 1, and a speed of 50 at a 0.02 s step, the
            // sweep ends at 2, so fast fruit cannot pass through thin colliders between steps.
            var delta = current + body.velocity * Time.fixedDeltaTime - previous;
            var hit = PatrickFruitHitQuery.FirstHit(previous, delta, 0.35f, LayerIndex.entityPrecise.mask | LayerIndex.world.mask, IgnoreCollider);
            previous = current;
            if (hit) {
                Detonate(current);
            }
        }

        /// <summary>
        /// Colliders without a live hurt box, such as world geometry, are never ignored. Dead
        /// targets and the thrower are always ignored. Same-team bodies are ignored only for freezy
        /// fruit, so a healing fruit can burst on an ally.
        /// </summary>
        bool IgnoreCollider(Collider collider) {
            var hurtBox = collider.GetComponent<HurtBox>();
            if (!hurtBox || !hurtBox.healthComponent) {
                return false;
            }
            var hitBody = hurtBox.healthComponent.body;
            if (!hurtBox.healthComponent.alive || (hitBody && hitBody.gameObject == projectile.owner)) {
                return true;
            }
            return freezy && hitBody && hitBody.teamComponent && projectile.teamFilter && hitBody.teamComponent.teamIndex == projectile.teamFilter.teamIndex;
        }

        public void OnProjectileImpact(ProjectileImpactInfo info) {
            if (!NetworkServer.active || detonated || !info.collider || IgnoreCollider(info.collider)) {
                return;
            }
            Detonate(info.estimatedPointOfImpact);
        }

        public void Detonate(Vector3 position) {
            // The flag is set before anything else so the sweep and the impact callback cannot
            // both detonate one fruit.
            if (!NetworkServer.active || detonated || !projectile.owner || !projectile.teamFilter) {
                return;
            }
            detonated = true;
            bool damagedEnemy = false;
            var team = projectile.teamFilter.teamIndex;
            // Counts only damage from this fruit to other teams, and freezes those victims for 3 s
            // when they can be frozen and lack the freeze-immune buff.
            Action<DamageReport> countEnemies = report => {
                if (report.damageInfo.inflictor == gameObject && report.damageDealt > 0f && report.victimTeamIndex != team) {
                    damagedEnemy = true;
                    if (freezy && report.victimBody) {
                        var stateOnHurt = report.victimBody.GetComponent<SetStateOnHurt>();
                        if (stateOnHurt && stateOnHurt.canBeFrozen && !report.victimBody.HasBuff(DLC2Content.Buffs.FreezeImmune)) {
                            stateOnHurt.SetFrozen(3f);
                        }
                    }
                }
            };
            // The handler is attached only while Fire runs and is removed in finally even if Fire
            // throws, so only damage reported during this blast is counted.
            GlobalEventManager.onServerDamageDealt += countEnemies;
            try {
                new BlastAttack {
                    attacker = projectile.owner,
                    inflictor = gameObject,
                    teamIndex = team,
                    baseDamage = damage.damage,
                    crit = damage.crit,
                    position = position,
                    radius = freezy ? 6f : PatrickStaticValues.fruitBlastRadius,
                    baseForce = 300f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    procCoefficient = projectile.procCoefficient,
                    damageType = DamageTypeCombo.GenericSecondary,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            } finally {
                GlobalEventManager.onServerDamageDealt -= countEnemies;
            }
            if (freezy) {
                Spawn(PatrickAssets.fruitIceEffect, position, 6f);
                Spawn(PatrickAssets.fruitBandEffect, position, 1.5f);
            } else {
                Spawn(PatrickAssets.fruitHealEffect, position, PatrickStaticValues.fruitBlastRadius);
                HealAllies(position, team);
                // Heal orbs appear only when the healing burst hurt no enemy.
                if (!damagedEnemy) {
                    PatrickFruitHealOrbs.Spawn(position, team);
                }
            }
            NetworkServer.Destroy(gameObject);
        }

        static void HealAllies(Vector3 position, TeamIndex team) {
            foreach (var teammate in TeamComponent.GetTeamMembers(team)) {
                var body = teammate ? teammate.GetComponent<CharacterBody>() : null;
                // A squared distance of 16 means allies within 4 units of the burst, the same as
                // the healing blast radius. Each one heals 15 percent.
                if (body && body.healthComponent && body.healthComponent.alive && (body.corePosition - position).sqrMagnitude <= PatrickStaticValues.fruitBlastRadius * PatrickStaticValues.fruitBlastRadius) {
                    body.healthComponent.HealFraction(0.15f, default(ProcChainMask));
                }
            }
        }

        static void Spawn(GameObject effect, Vector3 position, float scale = 1f) {
            if (effect) {
                EffectManager.SpawnEffect(effect, new EffectData { origin = position, scale = scale }, true);
            }
        }
    }
}
