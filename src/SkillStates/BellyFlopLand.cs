/*
 * Resolves the belly-flop landing. On entry it records the impact point and plays bubbles and
 * sound. On the authority it fires one blast of radius contactRadius, with damage scaled by
 * fallDamageMultiplier and force by knockbackMultiplier. For the first 0.8 s the server then sends
 * stun pulses every 0.1 s, each an overlap sphere whose radius grows from ringStartRadius to
 * ringEndRadius. Every living enemy is caught at most once, stunned and optionally damaged.
 * Horizontal motion is held at zero until landDuration ends, and virtual members let the headbutt
 * variant move the scaling from damage to knockback.
 */
using System.Collections.Generic;
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopLand : BaseState
    {
        /// <summary>
        /// Set by the fall state before this state starts, and sent over the network so the
        /// server-side pulse damage scales the same way.
        /// </summary>
        public float fallDistance;

        /// <summary>
        /// Health components already caught by a pulse; each target takes the stun and ring damage
        /// once per landing even though the pulses overlap.
        /// </summary>
        private readonly HashSet<HealthComponent> stunned = new HashSet<HealthComponent>();
        /// <summary>
        /// Starts at zero, so the first pulse fires on the first server physics step.
        /// </summary>
        private float pulseTimer;
        private Vector3 center;

        /// <summary>
        /// Caps the fall used for scaling: with a maximum of 20, a 35-unit fall counts as 20, and a
        /// negative total counts as zero.
        /// </summary>
        protected float scaledDistance => Mathf.Clamp(fallDistance, 0f, PatrickConfig.flopMaxScalingDistance.Value);
        protected virtual float fallDamageMultiplier =>
            PatrickFlopRules.Multiplier(scaledDistance, PatrickConfig.flopDamagePerMetre.Value);
        protected virtual float knockbackMultiplier =>
            1f;
        /// <summary>
        /// Zero here, which makes RingForce zero and skips the entry pulse; only a positive
        /// override turns both on.
        /// </summary>
        protected virtual float ringKnockback => 0f;
        protected virtual string animationState => "belly_butt_land";
        protected virtual float contactDamageCoefficient => PatrickConfig.flopDamage.Value;
        protected virtual float ringStartRadius => 2f;
        protected virtual float ringEndRadius => 10f;
        protected virtual float stunDuration => PatrickConfig.flopStunDuration.Value;
        protected virtual float ringDamageCoefficient => PatrickConfig.flopRingDamage.Value;
        protected virtual string landSound => "Play_Patrick_FlopHit";
        protected virtual float contactRadius => 3.5f;
        protected virtual float landDuration => 0.8f;

        public override void OnEnter()
        {
            base.OnEnter();
            PatrickCollisionToggle.Acquire(characterMotor);
            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            center = characterBody.footPosition;
            PatrickCombatVfx.SlamBubbles(center, ringEndRadius);
            // With knockback on, targets inside the contact radius are stunned and marked at once,
            // so the growing ring skips them later.
            if (NetworkServer.active && ringKnockback > 0f)
            {
                StunPulse(contactRadius);
            }
            PlayAnimation("FullBody, Override", animationState, "Flop.playbackRate", landDuration, 0f);

            Util.PlaySound(landSound, gameObject);
            if (isAuthority)
            {
                // Blast damage example: a coefficient of 4, a damage stat of 12 and a multiplier
                // of 1.5 give 72 per target, with no falloff across the radius.
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    baseDamage = contactDamageCoefficient * damageStat * fallDamageMultiplier,
                    baseForce = 600f * knockbackMultiplier,
                    bonusForce = Vector3.up * (1200f * knockbackMultiplier),
                    position = center,
                    radius = contactRadius,
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericSpecial,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
                // Always play the small impact burst (so the player gets feedback even on soft lands).
                // Scale matches the contact radius.
                if (PatrickAssets.flopImpactEffect)
                {
                    EffectManager.SpawnEffect(PatrickAssets.flopImpactEffect,
                        new EffectData { origin = center, scale = contactRadius }, true);
                }
                if (PatrickAssets.flopRingEffect)
                {
                    EffectManager.SpawnEffect(PatrickAssets.flopRingEffect, new EffectData { origin = center, scale = ringEndRadius }, true);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterMotor && isAuthority)
            {
                characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            }

            // The extra fixed step lets the pulse at or just after 0.8 s run at the full
            // ringEndRadius before the ring stops.
            if (NetworkServer.active && fixedAge <= 0.8f + Time.fixedDeltaTime)
            {
                pulseTimer -= Time.fixedDeltaTime;
                if (pulseTimer <= 0f)
                {
                    pulseTimer += 0.1f;
                    // Example: at a fixedAge of 0.4, progress is 0.5, so a ring running from 2 to
                    // 10 reaches radius 6.
                    float progress = Mathf.Clamp01(fixedAge / 0.8f);
                    StunPulse(Mathf.Lerp(ringStartRadius, ringEndRadius, progress));
                }
            }

            if (isAuthority && fixedAge >= landDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        private Vector3 RingForce(CharacterBody target)
        {
            Vector3 direction = target.corePosition - center;
            direction.y = 0f;
            // Pushes outward along the ground plane with half as much upward force; a target
            // straight above the center falls back to world forward, so the direction is never
            // zero.
            return (direction.sqrMagnitude > 0.001f ? direction.normalized : Vector3.forward) * ringKnockback + Vector3.up * (ringKnockback * 0.5f);
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(fallDistance);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            fallDistance = reader.ReadSingle();
        }

        private void StunPulse(float radius)
        {
            TeamIndex team = GetTeam();
            Collider[] colliders = Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < colliders.Length; i++)
            {
                HurtBox hurtBox = colliders[i].GetComponent<HurtBox>();
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive)
                {
                    continue;
                }
                HealthComponent health = hurtBox.healthComponent;
                if (stunned.Contains(health) || health.gameObject == gameObject)
                {
                    continue;
                }
                CharacterBody body = health.body;
                // Skips allies, bodies without a team, and anything more than 3 units above the
                // impact point, so targets on ledges over the slam are left alone.
                if (!body || !body.teamComponent || body.teamComponent.teamIndex == team || body.footPosition.y - center.y > 3f)
                {
                    continue;
                }
                // Marked before the stun and damage, so the target stays marked even when both are
                // switched off.
                stunned.Add(health);
                if (stunDuration > 0f)
                {
                    PatrickGrabController.Stun(body, stunDuration);
                }
                if (ringDamageCoefficient > 0f)
                {
                    // Ring hits carry a proc coefficient of 0.5, half that of the contact blast.
                    DamageInfo info = new DamageInfo
                    {
                        attacker = gameObject,
                        inflictor = gameObject,
                        damage = ringDamageCoefficient * damageStat * fallDamageMultiplier,
                        crit = RollCrit(),
                        position = hurtBox.transform.position,
                        force = RingForce(body),
                        procCoefficient = 0.5f,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = DamageTypeCombo.GenericSpecial
                    };
                    health.TakeDamage(info);
                    // Fire item / on-hit reactions for the pulse, like any other Patrick hit.
                    GlobalEventManager.instance.OnHitEnemy(info, health.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, health.gameObject);
                }
            }
        }

        public override void OnExit()
        {
            characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            PatrickCollisionToggle.Release(characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
