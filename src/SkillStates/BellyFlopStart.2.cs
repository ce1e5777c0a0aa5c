using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopStart : BaseSkillState
    {
        // Base plays the belly flop start animation.
        protected virtual string animationState => "belly_butt_start";

        // Builds the state to transition into. Base returns a belly flop fall.
        protected virtual BellyFlopFall CreateFallState() => new BellyFlopFall();

        public override void OnEnter()
        {
            base.OnEnter();
            PatrickCollisionToggle.Acquire(this.characterMotor);
            this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            this.PlayAnimation("FullBody, Override", animationState, "Flop.playbackRate", 0.3f);

            RoR2.Util.PlaySound("Play_Patrick_FlopStart", base.gameObject);

            if (base.isAuthority && this.characterMotor)
            {
                // If grounded, guarantee liftoff
                if (this.characterMotor.isGrounded)
                {
                    this.characterMotor.Motor.ForceUnground(0.1f);
                }

                // Rise, keeping half of the horizontal speed.
                this.characterMotor.velocity = new Vector3(
                    this.characterMotor.velocity.x * 0.5f,
                    Mathf.Max(this.characterMotor.velocity.y, 18f),
                    this.characterMotor.velocity.z * 0.5f
                );
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.isAuthority && base.fixedAge >= 0.3f)
            {
                this.outer.SetNextState(this.CreateFallState());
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
