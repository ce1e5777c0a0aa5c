using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    // Rolls until released or max duration, steering toward move input and damaging every tick.
    public class Cartwheel : BaseSkillState
    {
        protected virtual bool isMacho => false;
        protected virtual string preferredHitboxGroup => "CartwheelGroup";
        protected virtual float damageCoefficient => PatrickConfig.cartwheelDamage.Value;
        protected virtual float tickInterval => 0.5f;
        protected virtual float speedMultiplier => 1.5f;
        protected virtual float turnSpeed => 4f;
        protected virtual float maxDurationValue => PatrickConfig.cartwheelMaxDuration.Value;

        private Vector3 rollDirection;
        private float tickTimer;
        private float maxDuration;
        private HitBoxGroup hitBoxGroup;
        private GameObject shieldObject;
        private bool isCrit;
        private uint loopSoundId;
        private float loopSoundTimer;
        private Transform shieldDome;
        private Transform shieldDomeInner;

        public override void OnEnter()
        {
            base.OnEnter();

            PatrickCollisionToggle.Acquire(this.characterMotor);

            maxDuration = maxDurationValue;
            hitBoxGroup = FindHitBoxGroup(preferredHitboxGroup);
            if (!hitBoxGroup)
            {
                hitBoxGroup = FindHitBoxGroup("CartwheelGroup");
            }
            isCrit = RollCrit();
            rollDirection = GetInitialDirection();

            PlayAnimation("FullBody, Override", "cartwheel_loop");
            PlayLoopSound();

            if (isMacho)
            {
                ChildLocator childLocator = GetModelChildLocator();
                shieldObject = childLocator ? childLocator.FindChildGameObject("CartwheelShield") : null;
                if (shieldObject)
                {
                    shieldObject.SetActive(true);
                    TrailRenderer[] trails = shieldObject.GetComponentsInChildren<TrailRenderer>();
                    foreach (TrailRenderer trail in trails)
                    {
                        trail.Clear();
                    }
                    shieldDome = shieldObject.transform.Find("Dome");
                    shieldDomeInner = shieldObject.transform.Find("DomeInner");
                }

                if (NetworkServer.active)
                {
                    characterBody.AddBuff(PatrickBuffs.cartwheelArmor);
                }
            }

            if (characterBody)
            {
                characterBody.isSprinting = true;
            }
        }

        private Vector3 GetInitialDirection()
        {
            Vector3 aim = Vector3.zero;
            if (this.inputBank)
            {
                aim = this.inputBank.moveVector;
            }
            if (aim.sqrMagnitude < 0.01f && this.characterDirection)
            {
                aim = this.characterDirection.forward;
            }
            aim.y = 0f;
            return aim.sqrMagnitude > 0.001f ? aim.normalized : this.transform.forward;
        }

        private void PlayLoopSound()
        {
            loopSoundId = Util.PlaySound(isMacho ? "Play_Patrick_CartwheelMacho" : "Play_Patrick_Cartwheel", this.gameObject);
            loopSoundTimer = isMacho ? 0.85f : 1f;
        }

        public override void Update()
        {
            base.Update();
            if (shieldDome)
            {
                shieldDome.Rotate(0f, 0f, 260f * Time.deltaTime, Space.Self);
            }
            if (shieldDomeInner)
            {
                shieldDomeInner.Rotate(0f, 0f, -190f * Time.deltaTime, Space.Self);
            }

            loopSoundTimer -= Time.deltaTime;
            if (loopSoundTimer <= 0f)
            {
                PlayLoopSound();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!this.isAuthority)
            {
                return;
            }

            if (this.inputBank && this.inputBank.moveVector.sqrMagnitude > 0.01f)
            {
                Vector3 desired = this.inputBank.moveVector;
                desired.y = 0f;
                rollDirection = Vector3.RotateTowards(rollDirection, desired.normalized, turnSpeed * Time.fixedDeltaTime, 0f).normalized;
            }

            float distance = this.moveSpeedStat * this.characterBody.sprintingSpeedMultiplier * speedMultiplier;
            if (this.characterMotor)
            {
                this.characterMotor.rootMotion += rollDirection * distance * Time.fixedDeltaTime;
            }

            if (this.characterDirection)
            {
                this.characterDirection.forward = rollDirection;
            }

            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f)
            {
                tickTimer += tickInterval;
                FireTick();
            }

            bool stillHeld = this.inputBank && this.inputBank.skill3.down;
            if ((base.fixedAge >= 0.3f && !stillHeld) || base.fixedAge >= maxDuration)
            {
                this.outer.SetNextStateToMain();
            }
        }

        private void FireTick()
        {
            if (!hitBoxGroup)
            {
                return;
            }

            OverlapAttack attack = new OverlapAttack
            {
                attacker = this.gameObject,
                inflictor = this.gameObject,
                teamIndex = this.GetTeam(),
                damage = damageCoefficient * this.damageStat,
                procCoefficient = 0.5f,
                hitEffectPrefab = PatrickAssets.bellyHitEffect,
                forceVector = rollDirection * 600f + Vector3.up * 200f,
                pushAwayForce = 500f,
                hitBoxGroup = hitBoxGroup,
                isCrit = isCrit,
                damageType = DamageType.Generic,
                impactSound = PatrickAssets.cartwheelHitSoundEvent ? PatrickAssets.cartwheelHitSoundEvent.index : NetworkSoundEventIndex.Invalid
            };

            attack.Fire(null);
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "cartwheel_end", "Cartwheel.playbackRate", 0.25f);
            Util.PlaySound("Play_bison_charge_attack_end_skid", this.gameObject);
            if (loopSoundId != 0)
            {
                AkSoundEngine.StopPlayingID(loopSoundId, 150, AkCurveInterpolation.AkCurveInterpolation_Linear);
            }
            loopSoundTimer = float.PositiveInfinity;

            if (shieldObject)
            {
                shieldObject.SetActive(false);
            }

            if (isMacho && NetworkServer.active && characterBody.HasBuff(PatrickBuffs.cartwheelArmor))
            {
                characterBody.RemoveBuff(PatrickBuffs.cartwheelArmor);
            }

            PatrickCollisionToggle.Release(this.characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(rollDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            rollDirection = reader.ReadVector3();
        }
    }
}
