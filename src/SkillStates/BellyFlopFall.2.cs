using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class BellyFlopFall : BaseState
    {
        protected virtual string animationState => "belly_butt_fall";
        protected virtual BellyFlopLand CreateLandState() => new BellyFlopLand();
        protected virtual float airControl => 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();

            PatrickCollisionToggle.Acquire(this.characterMotor);

            this.characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            this.PlayAnimation("FullBody, Override", animationState);
            Util.PlaySound("Play_loader_R_variant_whooshDown", this.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!this.isAuthority || !this.characterMotor)
            {
                return;
            }

            Vector3 move = this.inputBank
                ? this.inputBank.moveVector * this.moveSpeedStat * airControl
                : Vector3.zero;

            this.characterMotor.velocity = new Vector3(move.x, -48f, move.z);

            if (this.characterMotor.isGrounded)
            {
                this.outer.SetNextState(CreateLandState());
            }
            else if (base.fixedAge >= 4f)
            {
                this.outer.SetNextStateToMain();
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
