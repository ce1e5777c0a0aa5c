/*
 * A two-state hammer-throw skill. HammerThrowCharge picks a grab target, spins while the key is
 * held to build a 0-to-1 charge, then passes the victim, charge and an aim point to
 * HammerThrowRelease, which launches the held body on an arc or fires a fruit when there is no
 * victim. The charge state is entered twice: the first pass (grabResolved false) only searches for
 * a target on the authority and re-enters itself with the result, which reaches other instances
 * through OnSerialize. Each state acquires the collision toggle and releases it in OnExit, and
 * both report the carried body through heldVictim.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class HammerThrowCharge : BaseSkillState, IPatrickCarryState
    {
        public GameObject victim;
        public bool grabResolved;
        private float maxCharge;
        private bool spinStarted;
        private uint loopSoundId;
        private float loopSoundTimer;

        public GameObject heldVictim => victim;

        /// <summary>
        /// Charge stays 0 until the start animation and the minimum charge time have both passed,
        /// then rises linearly to 1. With a start of 0.5 s, a minimum of 0.2 s and maxCharge 1.2 s,
        /// an age of 1.2 s gives (1.2 − 0.7) / 1.0 = 0.5. The 0.1 floor keeps the divisor positive
        /// when maxCharge is not above the minimum.
        /// </summary>
        public float charge => Mathf.Clamp01((base.fixedAge - PatrickStaticValues.hammerStartDuration - PatrickStaticValues.hammerMinChargeTime) / Mathf.Max(0.1f, maxCharge - PatrickStaticValues.hammerMinChargeTime));

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the resolved pass acquires, matching OnExit, which releases only when
            // grabResolved is set.
            if (grabResolved)
            {
                PatrickCollisionToggle.Acquire(characterMotor);
            }
            // Floors the configured maximum at 0.1 s so later divisions and timings stay positive.
            maxCharge = Mathf.Max(0.1f, PatrickConfig.hammerMaxChargeTime.Value);
            if (!grabResolved)
            {
                // Only the authority chooses the target; other instances of this first pass idle
                // until the replicated second state arrives.
                if (base.isAuthority)
                {
                    CharacterBody target = PatrickSkillHelpers.FindGrabTarget(base.characterBody, base.GetAimRay().direction);
                    // Carries activatorSkillSlot forward so IsKeyDownAuthority in the new state
                    // reads the same skill's button.
                    outer.SetNextState(new HammerThrowCharge
                    {
                        victim = target ? target.gameObject : null,
                        grabResolved = true,
                        activatorSkillSlot = base.activatorSkillSlot
                    });
                }

                // Skips animation, sound and grab on the first pass; these run once, in the
                // resolved state.
                return;
            }

            PlayAnimation("FullBody, Override", "hammer_start_m", "Hammer.playbackRate", PatrickStaticValues.hammerStartDuration);
            // The id is kept so OnExit can stop the spin sound.
            loopSoundId = Util.PlaySound("Play_Patrick_HammerSpin", gameObject);

            // The grab itself happens only on the server, and holdInHands is set only when Grab
            // returns a controller.
            if (NetworkServer.active && victim)
            {
                PatrickGrabController controller = PatrickGrabController.Grab(base.characterBody, victim.GetComponent<CharacterBody>());
                if (controller)
                {
                    controller.holdInHands = true;
                }
            }

            // With no victim the hand shows a fruit instead, which the release state later throws.
            if (!victim)
            {
                PatrickSkillHelpers.ShowHandFruit(base.characterBody);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The unresolved pass does nothing while it waits to be replaced.
            if (!grabResolved)
            {
                return;
            }

            base.StartAimMode(0.5f);

            // Switches to the looping spin animation once, after the start animation's duration.
            if (!spinStarted && base.fixedAge >= PatrickStaticValues.hammerStartDuration)
            {
                spinStarted = true;
                PlayAnimation("FullBody, Override", "hammer_spin_m");
            }

            // Replays the spin sound every HammerLoopLength seconds; loopSoundId follows the
            // latest playback, the one OnExit stops.
            loopSoundTimer += Time.fixedDeltaTime;
            if (loopSoundTimer >= PatrickAssets.HammerLoopLength)
            {
                loopSoundTimer = 0f;
                loopSoundId = Util.PlaySound("Play_Patrick_HammerSpin", gameObject);
            }

            // The reticle and the release decision run on the authority only; other instances
            // follow the replicated release state.
            if (!isAuthority)
            {
                return;
            }

            PatrickThrowReticle.Show(base.characterBody, victim, Mathf.Lerp(PatrickStaticValues.hammerMinDistance, PatrickStaticValues.hammerMaxDistance, charge));

            // Letting go before the minimum does not release; the key stays up, so release happens
            // on the first tick the minimum is reached. The throw is forced one second after full
            // charge: with a start of 0.5 s and maxCharge 1.2 s, at 2.7 s.
            bool releasedEarly = !base.IsKeyDownAuthority();
            bool pastMinimum = base.fixedAge >= PatrickStaticValues.hammerStartDuration + PatrickStaticValues.hammerMinChargeTime;
            bool expired = base.fixedAge >= PatrickStaticValues.hammerStartDuration + maxCharge + 1f;
            if ((releasedEarly && pastMinimum) || expired)
            {
                // Charge, range and target point are fixed here on the authority and sent inside
                // the release state, so all instances throw with the same values.
                float releaseCharge = charge;
                float releaseRange = Mathf.Lerp(PatrickStaticValues.hammerMinDistance, PatrickStaticValues.hammerMaxDistance, releaseCharge);
                Vector3 targetPoint = PatrickSkillHelpers.FindThrowTargetPoint(base.characterBody, base.GetAimRay(), releaseRange, victim, out GameObject targetObject);
                outer.SetNextState(new HammerThrowRelease
                {
                    victim = victim,
                    charge = releaseCharge,
                    targetPoint = targetPoint,
                    targetObject = targetObject
                });
            }
        }

        public override void OnExit()
        {
            // Runs on every exit, including the first pass, which never showed a reticle.
            PatrickThrowReticle.Hide(base.characterBody);
            // Fruit, spin sound and collision toggle exist only on the resolved pass.
            if (grabResolved)
            {
                PatrickSkillHelpers.HideHeldFruit(base.characterBody);
                if (loopSoundId != 0)
                {
                    AkSoundEngine.StopPlayingID(loopSoundId);
                }
                PatrickCollisionToggle.Release(characterMotor);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(grabResolved);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            grabResolved = reader.ReadBoolean();
        }
    }

    public class HammerThrowRelease : BaseSkillState, IPatrickCarryState
    {
        public GameObject victim;
        public float charge;
        public Vector3 targetPoint;
        public GameObject targetObject;
        private float duration;
        private bool hasThrown;

        /// <summary>
        /// After the throw the state no longer reports a carried body.
        /// </summary>
        public GameObject heldVictim => hasThrown ? null : victim;

        public override void OnEnter()
        {
            base.OnEnter();
            PatrickCollisionToggle.Acquire(characterMotor);
            // Duration shrinks with attack speed, e.g. a base of 0.6 s at attack speed 1.5 gives
            // 0.4 s.
            duration = PatrickStaticValues.hammerReleaseDuration / attackSpeedStat;
            base.StartAimMode(duration + 0.5f);
            PlayAnimation("FullBody, Override", "hammer_throw_m", "Hammer.playbackRate", duration);

            if (!victim)
            {
                PatrickSkillHelpers.ShowHandFruit(base.characterBody);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The throw fires once, at a fraction of the animation; it runs on every instance, and
            // Throw splits the work between server and authority.
            if (!hasThrown && base.fixedAge >= duration * PatrickStaticValues.hammerReleaseFraction)
            {
                hasThrown = true;
                Throw();
            }

            if (isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            Util.PlaySound("Play_Patrick_HammerRelease", gameObject);
            PatrickSkillHelpers.HideHeldFruit(base.characterBody);

            // Range, blast radius and damage all scale with charge; at charge 0.5 each sits midway
            // between its minimum and its maximum, the damage maximum coming from config.
            float releaseRange = Mathf.Lerp(PatrickStaticValues.hammerMinDistance, PatrickStaticValues.hammerMaxDistance, charge);
            float blastRadius = Mathf.Lerp(PatrickStaticValues.hammerMinBlastRadius, PatrickStaticValues.hammerMaxBlastRadius, charge);
            float damage = Mathf.Lerp(PatrickStaticValues.hammerMinDamageCoefficient, PatrickConfig.hammerDamage.Value, charge);

            // A held victim is thrown by the server; without one, the authority fires a fruit
            // instead. The controller gets the raw damage coefficient, while the fruit gets it
            // multiplied by damageStat.
            if (victim)
            {
                if (NetworkServer.active)
                {
                    // If no controller comes back for this victim and body, nothing is thrown.
                    PatrickGrabController controller = PatrickGrabController.GetHeld(victim, base.characterBody);
                    if (controller)
                    {
                        Vector3 start = victim.transform.position;
                        Vector3 end = targetPoint;
                        GameObject endTarget = targetObject;
                        // ClampEliteThrow may move the end point and target; when it returns true
                        // the range is scaled by the elite throw setting, which also changes the
                        // arc height below.
                        if (PatrickSkillHelpers.ClampEliteThrow(base.characterBody, victim, releaseRange, ref end, ref endTarget))
                        {
                            releaseRange *= PatrickConfig.eliteThrowDistance.Value;
                        }

                        // The arc peak grows with range but never drops below throwHeight: a 40 m
                        // range gives a height of 8 unless throwHeight is larger.
                        float height = Mathf.Max(PatrickStaticValues.throwHeight, releaseRange * 0.2f);
                        Vector3 velocity = PatrickSkillHelpers.ComputeInterceptArc(start, end, endTarget, height, PatrickStaticValues.throwGravity);
                        controller.Throw(velocity, PatrickStaticValues.throwGravity, damage, blastRadius, base.RollCrit(), endTarget);
                    }
                }
            }
            else if (isAuthority)
            {
                PatrickSkillHelpers.FireFruit(gameObject, base.characterBody, base.GetAimRay(), targetPoint, damage * damageStat, base.RollCrit(), targetObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(charge);
            writer.Write(targetPoint);
            writer.Write(targetObject);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            charge = reader.ReadSingle();
            targetPoint = reader.ReadVector3();
            targetObject = reader.ReadGameObject();
        }

        public override void OnExit()
        {
            // Hides the fruit again so it disappears even if the state is interrupted before Throw
            // runs.
            PatrickSkillHelpers.HideHeldFruit(base.characterBody);
            PatrickCollisionToggle.Release(characterMotor);
            base.OnExit();
        }
    }
}
