/*
 * Holds two empty sample states for BaseTimedSkillState. Both set a 1.5 s duration. The first
 * gives a start and an end fraction for its cast window and has all three cast hooks, while the
 * second gives only a start fraction and an enter hook.
 */
using PatrickMod.Survivors.Patrick.Components;
using RoR2;

namespace PatrickMod.Modules.BaseStates
{
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => 0.2f;
        public override float TimedBaseCastEndPercentTime => 0.9f;

        protected override void OnCastEnter()
        {
        }

        protected override void OnCastFixedUpdate()
        {
        }

        protected override void OnCastExit()
        {
        }
    }

    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;

        public override float TimedBaseCastStartPercentTime => 0.2f;

        protected override void OnCastEnter()
        {
        }
    }
}
