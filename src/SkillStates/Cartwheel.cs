/*
 * Runs a steerable roll on the authority. Each physics step turns the roll direction toward the
 * stick by at most turnSpeed radians per second, moves the body along it through root motion at a
 * multiple of its move speed, and fires a hitbox overlap attack every tickInterval. The roll ends
 * once the skill3 input is released after 0.3 s, or when the maximum duration runs out. Sound and
 * the spinning shield meshes of the upgraded form update every frame on every instance, while the
 * armour buff is added and removed only on the server.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class Cartwheel : BaseSkillState
    {
        private Vector3 rollDirection;
        private float tickTimer;
        private float maxDuration;
        /// <summary>
        /// Resolved once on entry, falling back to the plain cartwheel group; if neither group
        /// exists, the ticks do nothing.
        /// </summary>
        private HitBoxGroup hitBoxGroup;
        private GameObject shieldObject;
        /// <summary>
        /// Rolled once, so every tick of one roll is either all crits or none.
        /// </summary>
        private bool isCrit;
        /// <summary>
        /// Id of the most recent sound start, used to fade the sound out on exit.
        /// </summary>
        private uint loopSoundId;
        private float loopSoundTimer;
        private Transform shieldDome;
        private Transform shieldDomeInner;

        protected virtual bool isMacho => false;
        protected virtual string preferredHitboxGroup => "CartwheelGroup";
        protected virtual float damageCoefficient => PatrickConfig.cartwheelDamage.Value;
        protected virtual float tickInterval => 0.5f;
        protected virtual float speedMultiplier => 1.5f;
        protected virtual float turnSpeed => 4f;
        protected virtual float maxDurationValue => PatrickConfig.cartwheelMaxDuration.Value;

        public override void OnEnter()
        {
            base.OnEnter();
            PatrickCollisionToggle.Acquire(characterMotor);
            maxDuration = maxDurationValue;
            hitBoxGroup = FindHitBoxGroup(preferredHitboxGroup);
            if (!hitBoxGroup)
            {
                hitBoxGroup = FindHitBoxGroup("CartwheelGroup");
            }
            isCrit = RollCrit();
            // The starting direction is fixed here; later input only bends it at the limited turn
            // rate.
            rollDirection = GetInitialDirection();
            PlayAnimation("FullBody, Override", "cartwheel_loop");
            PlayLoopSound();

            if (isMacho)
            {
                ChildLocator locator = GetModelChildLocator();
                shieldObject = locator ? locator.FindChildGameObject("CartwheelShield") : null;
                if (shieldObject)
                {
                    shieldObject.SetActive(true);
                    // Trails are cleared before emitting, so they do not draw a streak from where
                    // the shield was last shown.
                    foreach (TrailRenderer trail in shieldObject.GetComponentsInChildren<TrailRenderer>())
                    {
                        trail.widthMultiplier = 1f;
                        trail.time = 0.28f;
                        trail.Clear();
                        trail.emitting = true;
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
            Vector3 direction = Vector3.zero;
            if (inputBank)
            {
                direction = inputBank.moveVector;
            }
            // Without stick input the roll starts along the facing; if that is flat zero too, the
            // object's forward is used.
            if (direction.sqrMagnitude < 0.01f && characterDirection)
            {
                direction = characterDirection.forward;
            }
            direction.y = 0f;
            return direction.sqrMagnitude > 0.001f ? direction.normalized : transform.forward;
        }

        private void PlayLoopSound()
        {
            loopSoundId = Util.PlaySound(isMacho ? "Play_Patrick_CartwheelMacho" : "Play_Patrick_Cartwheel", gameObject);
            // Re-trigger the (non-looping) clip about every second so it stays
            // continuous for the whole cartwheel.
            loopSoundTimer = isMacho ? 0.85f : 1f;
        }

        public override void Update()
        {
            base.Update();
            if (shieldDome)
            {
                // The outer and inner domes spin opposite ways, at 260 and 190 degrees per second,
                // timed by frame time rather than by physics steps.
                shieldDome.Rotate(0f, 0f, 260f * Time.deltaTime, Space.Self);
            }
            if (shieldDomeInner)
            {
                shieldDomeInner.Rotate(0f, 0f, -190f * Time.deltaTime, Space.Self);
            }

            // Keep the footstep/dust loop alive across the whole cartwheel.
            loopSoundTimer -= Time.deltaTime;
            if (loopSoundTimer <= 0f)
            {
                PlayLoopSound();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }

            if (inputBank && inputBank.moveVector.sqrMagnitude > 0.01f)
            {
                Vector3 desired = inputBank.moveVector;
                desired.y = 0f;
                // The last argument of zero keeps the vector's length fixed. With a turnSpeed of 4
                // and a 0.02 s step, the heading turns at most 0.08 radians per step, so a full
                // reversal takes about 0.8 s.
                rollDirection = Vector3.RotateTowards(rollDirection, desired.normalized,
                    turnSpeed * Time.fixedDeltaTime, 0f).normalized;
            }
            if (characterBody)
            {
                characterBody.isSprinting = true;
            }

            // Example: a move speed of 7 times 1.5 gives 10.5 units per second of roll.
            float speed = (characterBody ? characterBody.moveSpeed : moveSpeedStat) * speedMultiplier;
            if (characterMotor)
            {
                // Root motion is added as a displacement for this step, so the speed is multiplied
                // by the step length.
                characterMotor.rootMotion += rollDirection * speed * Time.fixedDeltaTime;
            }
            if (characterDirection)
            {
                characterDirection.forward = rollDirection;
            }

            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f)
            {
                // Adding instead of resetting keeps the ticks on a steady rhythm; because the
                // timer starts at zero, the first hit lands on the first step.
                tickTimer += tickInterval;
                FireTick();
            }

            bool held = inputBank && inputBank.skill3.down;
            // The 0.3 s floor guarantees a short roll even on a quick tap.
            if ((fixedAge >= 0.3f && !held) || fixedAge >= maxDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireTick()
        {
            if (!hitBoxGroup)
            {
                return;
            }
            new OverlapAttack
            {
                isCrit = isCrit,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = 0.5f,
                hitEffectPrefab = PatrickAssets.bellyHitEffect,
                forceVector = rollDirection * 600f + Vector3.up * 200f,
                pushAwayForce = 500f,
                hitBoxGroup = hitBoxGroup,
                damageType = DamageType.Generic,
                impactSound = PatrickAssets.cartwheelHitSoundEvent ? PatrickAssets.cartwheelHitSoundEvent.index : NetworkSoundEventIndex.Invalid
            }.Fire();
        }

        public override void OnExit()
        {
            PlayAnimation("FullBody, Override", "cartwheel_end", "Cartwheel.playbackRate", 0.25f, 0f);
            Util.PlaySound("Play_bison_charge_attack_end_skid", gameObject);
            if (loopSoundId != 0u)
            {
                // Fades the last started clip out over 150 ms.
                AkSoundEngine.StopPlayingID(loopSoundId, 150, AkCurveInterpolation.Linear);
            }
            // Prevent any pending update tick from re-triggering the sound after stop.
            loopSoundTimer = float.PositiveInfinity;
            if (shieldObject)
            {
                foreach (TrailRenderer trail in shieldObject.GetComponentsInChildren<TrailRenderer>())
                {
                    trail.emitting = false;
                    // Keep the ribbon alive for ~0.5s after shield end so the fade-out
                    // reads as a trail dissipating.
                    PatrickTrailFade.Detach(trail, 0.5f);
                    trail.Clear();
                }
                shieldObject.SetActive(false);
            }
            // The HasBuff check keeps removal from running when the buff was never added on this
            // server.
            if (isMacho && NetworkServer.active && characterBody.HasBuff(PatrickBuffs.cartwheelArmor))
            {
                characterBody.RemoveBuff(PatrickBuffs.cartwheelArmor);
            }
            PatrickCollisionToggle.Release(characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // rollDirection is sent with the state, so other instances share the current heading.
            writer.Write(rollDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            rollDirection = reader.ReadVector3();
        }
    }
}
