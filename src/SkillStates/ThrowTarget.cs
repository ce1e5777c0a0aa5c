/*
 * Plays the throw and, part way through it, lets go of whatever CarryTarget was holding. The
 * duration shrinks with attack speed, and the release happens once fixedAge reaches duration times
 * throwReleaseFraction. A held victim is launched on the server along an arc toward the target,
 * while a fruit is fired as a projectile by the owning client. Entering and exiting both clear
 * shared carry visuals and balance a collision-toggle acquire with a release. The target chosen by
 * the owning client is serialized so other copies of the state use the same point and object.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EntityStates;
using R2API;
using KinematicCharacterController;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class ThrowTarget : BaseSkillState, Components.IPatrickCarryState
    {
        /// <summary>
        /// Reports nothing as held once the release has happened, even though victim keeps its
        /// reference until the state ends.
        /// </summary>
        public GameObject heldVictim { get { return hasReleased ? null : victim; } }

        public GameObject victim;
        public Vector3 targetPoint;
        public GameObject targetObject;
        public bool fruitInHand;

        private float duration;
        private bool hasReleased;

        public override void OnEnter()
        {
            base.OnEnter();

            Components.PatrickCollisionToggle.Acquire(base.characterMotor);

            // Higher attack speed gives a shorter throw; for example, a base of 1 s at attack
            // speed 2 gives 0.5 s, and with a release fraction of 0.5 the release comes at 0.25 s.
            duration = PatrickStaticValues.throwBaseDuration / base.attackSpeedStat;
            base.StartAimMode(duration + 0.5f, false);

            PlayAnimation("FullBody, Override", "carrythrow", "Throw.playbackRate", duration, 0f);

            // A zero target point means none was passed in, so the owning client picks one the
            // same way CarryTarget does; a point that is exactly at the world origin is also
            // recomputed.
            if (base.isAuthority && targetPoint == Vector3.zero)
            {
                targetPoint = Components.PatrickSkillHelpers.FindThrowTargetPoint(base.characterBody, base.GetAimRay(), PatrickStaticValues.throwDistance, victim, out targetObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // hasReleased makes the release run only once, and it runs on every copy so sound and
            // visuals play everywhere.
            if (!hasReleased && (base.fixedAge >= duration * PatrickStaticValues.throwReleaseFraction))
            {
                hasReleased = true;
                Release();
            }

            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Release()
        {
            Components.PatrickSkillHelpers.HideHeldFruit(base.characterBody);

            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                modelAnimator.SetBool("isCarrying", false);
            }

            if (victim)
            {
                Util.PlaySound("Play_Patrick_Throw", base.gameObject);

                if (NetworkServer.active)
                {
                    // Looks up the grab controller for this victim and this thrower; when none is
                    // found, nothing is launched.
                    Components.PatrickGrabController grabController = Components.PatrickGrabController.GetHeld(victim, base.characterBody);
                    if (grabController)
                    {
                        Vector3 launchPoint = victim.transform.position;
                        // Local copies are used because ClampEliteThrow may change them by
                        // reference, and the serialized targetPoint and targetObject fields must
                        // stay as chosen.
                        Vector3 aimPoint = targetPoint;
                        GameObject aimObject = targetObject;
                        Components.PatrickSkillHelpers.ClampEliteThrow(base.characterBody, victim, PatrickStaticValues.throwDistance, ref aimPoint, ref aimObject);
                        Vector3 velocity = Components.PatrickSkillHelpers.ComputeInterceptArc(launchPoint, aimPoint, aimObject, PatrickStaticValues.throwHeight, PatrickStaticValues.throwGravity);
                        grabController.Throw(velocity, PatrickStaticValues.throwGravity, PatrickConfig.throwDamage.Value, PatrickStaticValues.throwBlastRadius, base.RollCrit(), aimObject);
                    }
                }
            }
            else
            {
                Util.PlaySound("Play_Patrick_Throw", base.gameObject);

                if (base.isAuthority)
                {
                    // The fruit's damage is the configured value scaled by this body's damage
                    // stat, and only the owning client fires it.
                    Components.PatrickSkillHelpers.FireFruit(base.gameObject, base.characterBody, base.GetAimRay(), targetPoint, PatrickConfig.throwDamage.Value * damageStat, base.RollCrit(), targetObject);
                }
            }
        }

        public override void OnExit()
        {
            // Cleared again here so the flag and fruit are reset even when the state is
            // interrupted before the release point.
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                modelAnimator.SetBool("isCarrying", false);
            }

            Components.PatrickSkillHelpers.HideHeldFruit(base.characterBody);

            Components.PatrickCollisionToggle.Release(base.characterMotor);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(victim);
            writer.Write(targetPoint);
            writer.Write(targetObject);
            writer.Write(fruitInHand);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            victim = reader.ReadGameObject();
            targetPoint = reader.ReadVector3();
            targetObject = reader.ReadGameObject();
            fruitInHand = reader.ReadBoolean();
        }
    }
}
