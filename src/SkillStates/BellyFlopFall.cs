/*
 * Drives the falling part of the belly flop on the authority. Every physics step it adds the drop
 * since the last step to fallDistance, forces a fixed downward speed of 48, and lets input steer
 * sideways at a fraction of move speed. Touching ground hands the accumulated distance to the
 * state built by CreateLandState. Falling for 4 s without landing returns to the main state with
 * no landing hit.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopFall : BaseState
    {
        public float fallDistance;
        private float lastHeight;

        protected virtual string animationState => "belly_butt_fall";
        protected virtual BellyFlopLand CreateLandState() => new BellyFlopLand();
        protected virtual float airControl => 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Seeded from the current foot height, so the first step counts only motion made
            // inside this state; the total adds onto the distance passed in from the start state.
            lastHeight = characterBody.footPosition.y;
            PatrickCollisionToggle.Acquire(characterMotor);
            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            PlayAnimation("FullBody, Override", animationState);
            Util.PlaySound("Play_loader_R_variant_whooshDown", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !characterMotor)
            {
                return;
            }

            float currentHeight = characterBody.footPosition.y;
            fallDistance = PatrickFlopRules.Accumulate(fallDistance, lastHeight, currentHeight);
            lastHeight = currentHeight;
            // Example: a move speed of 7 and an airControl of 0.35 give at most 2.45 units per
            // second of sideways drift at full stick.
            Vector3 control = inputBank ? inputBank.moveVector * moveSpeedStat * airControl : Vector3.zero;
            characterMotor.velocity = new Vector3(control.x, -48f, control.z);

            if (characterMotor.isGrounded)
            {
                BellyFlopLand land = CreateLandState();
                land.fallDistance = fallDistance;
                outer.SetNextState(land);
            }
            else if (fixedAge >= 4f)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// fallDistance travels with the state, so other instances of it hold the same total.
        /// </summary>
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

        public override void OnExit()
        {
            characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            PatrickCollisionToggle.Release(characterMotor);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
