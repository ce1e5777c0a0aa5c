/*
 * Opens the belly-flop chain with a short upward hop. On entry the body gets fall-damage immunity
 * and takes the shared collision toggle. On the authority its horizontal speed is halved and its
 * upward speed is raised to at least 18. Each authority physics step folds the height change into
 * a running fall distance, and after 0.3 s the state built by CreateFallState takes over, carrying
 * that distance.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopStart : BaseSkillState
    {
        private float fallDistance;
        private float lastHeight;

        protected virtual string animationState => "belly_butt_start";
        protected virtual BellyFlopFall CreateFallState() => new BellyFlopFall();

        public override void OnEnter()
        {
            base.OnEnter();
            lastHeight = characterBody.footPosition.y;
            // Paired with the Release in OnExit; each state of the chain takes and gives back its
            // own hold, so the holds stay balanced across the chain.
            PatrickCollisionToggle.Acquire(characterMotor);
            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            PlayAnimation("FullBody, Override", animationState, "Flop.playbackRate", 0.3f, 0f);
            Util.PlaySound("Play_Patrick_FlopStart", gameObject);
            if (isAuthority && characterMotor)
            {
                if (characterMotor.isGrounded)
                {
                    // Ungrounding first stops the motor from keeping the body snapped to the
                    // ground, so the upward velocity set below can lift it.
                    characterMotor.Motor.ForceUnground(0.1f);
                }
                characterMotor.velocity = new Vector3(characterMotor.velocity.x * 0.5f, Mathf.Max(characterMotor.velocity.y, 18f), characterMotor.velocity.z * 0.5f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority)
            {
                return;
            }

            float currentHeight = characterBody.footPosition.y;
            fallDistance = PatrickFlopRules.Accumulate(fallDistance, lastHeight, currentHeight);
            lastHeight = currentHeight;
            if (fixedAge >= 0.3f)
            {
                BellyFlopFall fall = CreateFallState();
                fall.fallDistance = fallDistance;
                outer.SetNextState(fall);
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
