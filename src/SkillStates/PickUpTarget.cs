/*
 * Opens a grab: after attack-speed-scaled timing, the authority looks for a target during a window
 * between grabWindowStart and grabWindowEnd of the duration. A hit moves to CarryTarget holding
 * that body; no hit by the window's end moves to CarryTarget with a fruit instead.
 */
using EntityStates;
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class PickUpTarget : BaseSkillState
    {
        private float duration;
        private bool attempted;
        private bool failed;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = PatrickStaticValues.pickupBaseDuration / attackSpeedStat;
            base.StartAimMode(duration + 0.5f);
            PlayAnimation("FullBody, Override", "carrypickup", "Throw.playbackRate", duration);
            Util.PlaySound("Play_Patrick_Lift", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!isAuthority)
            {
                return;
            }

            // Inside the window the search repeats every tick until a target is found or the
            // window closes.
            if (!attempted && base.fixedAge >= duration * PatrickStaticValues.grabWindowStart)
            {
                CharacterBody target = PatrickSkillHelpers.FindGrabTarget(base.characterBody, base.GetAimRay().direction);
                if (target)
                {
                    attempted = true;
                    outer.SetNextState(new CarryTarget
                    {
                        victim = target.gameObject,
                        activatorSkillSlot = base.activatorSkillSlot
                    });
                    return;
                }

                // At the window's end both flags are set on the same tick, so the fallback below
                // fires right away.
                if (base.fixedAge >= duration * PatrickStaticValues.grabWindowEnd)
                {
                    attempted = true;
                    failed = true;
                }
            }

            // Since attempted is set, the search above is skipped from here on.
            if (failed && base.fixedAge >= duration * PatrickStaticValues.grabWindowEnd)
            {
                outer.SetNextState(new CarryTarget
                {
                    victim = null,
                    carryingFruit = true,
                    activatorSkillSlot = base.activatorSkillSlot
                });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
