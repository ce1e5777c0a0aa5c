using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine.Networking;
using System.Collections.Generic;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopLand : BaseState
    {
        protected virtual string animationState => "belly_butt_land";
        protected virtual float contactDamageCoefficient => PatrickConfig.flopDamage.Value;
        protected virtual float ringStartRadius => 2f;
        protected virtual float ringEndRadius => 10f;
        protected virtual float stunDuration => PatrickConfig.flopStunDuration.Value;
        protected virtual float ringDamageCoefficient => PatrickConfig.flopRingDamage.Value;
        protected virtual string landSound => "Play_Patrick_FlopHit";
        protected virtual float contactRadius => 3.5f;
        protected virtual float landDuration => 0.8f;
        private readonly HashSet<HealthComponent> stunned = new HashSet<HealthComponent>();
        private float pulseTimer;
        private Vector3 center;

        public override void OnEnter()
        {
            base.OnEnter();

            PatrickCollisionToggle.Acquire(this.characterMotor);

            this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            center = this.characterBody.footPosition;
            this.PlayAnimation("FullBody, Override", animationState, "Flop.playbackRate", landDuration);
            Util.PlaySound(landSound, this.gameObject);

            if (this.isAuthority)
            {
                new BlastAttack
                {
                    attacker = this.gameObject,
                    inflictor = this.gameObject,
                    teamIndex = this.GetTeam(),
                    baseDamage = contactDamageCoefficient * this.damageStat,
                    baseForce = 600f,
                    bonusForce = Vector3.up * 1200f,
                    position = center,
                    radius = contactRadius,
                    procCoefficient = 1f,
                    falloffModel = BlastAttack.FalloffModel.None,
                    crit = this.RollCrit(),
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageTypeCombo.GenericSpecial,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();

                if (PatrickAssets.flopImpactEffect)
                {
                    EffectManager.SpawnEffect(PatrickAssets.flopImpactEffect, new EffectData
                    {
                        origin = center,
                        scale = contactRadius
                    }, true);
                }

                if (PatrickAssets.flopRingEffect)
                {
                    EffectManager.SpawnEffect(PatrickAssets.flopRingEffect, new EffectData
                    {
                        origin = center,
                        scale = ringEndRadius
                    }, true);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.characterMotor && this.isAuthority)
            {
                this.characterMotor.velocity = new Vector3(0f, this.characterMotor.velocity.y, 0f);
            }

            if (NetworkServer.active)
            {
                float duration = 0.8f;
                if (base.fixedAge <= duration + Time.fixedDeltaTime)
                {
                    pulseTimer -= Time.fixedDeltaTime;
                    if (pulseTimer <= 0f)
                    {
                        pulseTimer += 0.1f;
                        float progress = Mathf.Clamp01(base.fixedAge / duration);
                        StunPulse(Mathf.Lerp(ringStartRadius, ringEndRadius, progress));
                    }
                }
            }

            if (this.isAuthority && base.fixedAge >= landDuration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void StunPulse(float radius)
        {
            TeamIndex team = this.GetTeam();
            Collider[] hits = Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            foreach (Collider hit in hits)
            {
                HurtBox hurtBox = hit.GetComponent<HurtBox>();
                if (!hurtBox || !hurtBox.healthComponent || !hurtBox.healthComponent.alive)
                {
                    continue;
                }

                HealthComponent health = hurtBox.healthComponent;
                if (stunned.Contains(health) || health.gameObject == this.gameObject)
                {
                    continue;
                }

                CharacterBody body = health.body;
                if (!body || !body.teamComponent || body.teamComponent.teamIndex == team)
                {
                    continue;
                }

                if (body.footPosition.y - center.y > 3f)
                {
                    continue;
                }

                stunned.Add(health);
                PatrickGrabController.Stun(body, stunDuration);

                if (ringDamageCoefficient > 0f)
                {
                    DamageInfo impact = new DamageInfo
                    {
                        attacker = this.gameObject,
                        inflictor = this.gameObject,
                        damage = ringDamageCoefficient * this.damageStat,
                        crit = this.RollCrit(),
                        position = hurtBox.transform.position,
                        force = Vector3.zero,
                        procCoefficient = 0.5f,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = DamageTypeCombo.GenericSpecial
                    };
                    health.TakeDamage(impact);
                    GlobalEventManager.instance.OnHitEnemy(impact, health.gameObject);
                    GlobalEventManager.instance.OnHitAll(impact, health.gameObject);
                }
            }
        }

        public override void OnExit()
        {
            this.characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            PatrickCollisionToggle.Release(this.characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
