/*
 * A skill definition that refuses to start while its state machine is in a carry state or
 * PickUpTarget. Its per-tick update, and with it the cooldown, pauses while carrying, and its
 * recharge interval is fixed at four seconds.
 */
using PatrickMod.Survivors.Patrick.Components;
using PatrickMod.Survivors.Patrick.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    /// <summary>
    /// Keep a distinct SkillDef from the Flop, and never permit use while
    /// carrying.
    /// </summary>
    public class PatrickFruitThrowSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            if (!base.CanExecute(skillSlot)) return false;
            return !(skillSlot.stateMachine.state is IPatrickCarryState)
                && !(skillSlot.stateMachine.state is PickUpTarget);
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            // Checking the state machine first means a slot without one still falls through to the
            // base update.
            if (skillSlot.stateMachine && skillSlot.stateMachine.state is IPatrickCarryState)
            {
                return;
            }
            base.OnFixedUpdate(skillSlot, deltaTime);
        }

        public override float GetRechargeInterval(GenericSkill skillSlot)
        {
            return 4f;
        }
    }
}
