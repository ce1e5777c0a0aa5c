using PatrickMod.Survivors.Patrick;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class MachoCartwheel : Cartwheel
    {
        protected override bool isMacho => true;
        protected override float turnSpeed => 1.5f;
        protected override string preferredHitboxGroup => "MachoCartwheelGroup";
        protected override float damageCoefficient => PatrickConfig.machoCartwheelDamage.Value;
        protected override float tickInterval => 0.5f;
        protected override float speedMultiplier => 1.1f;
        protected override float maxDurationValue => PatrickConfig.machoCartwheelMaxDuration.Value;
    }
}
