/*
 * Upgraded roll that turns on the shield visuals and the server armour buff. It rolls slower, at
 * 1.2 times move speed, and uses its own hitbox group, damage and maximum duration.
 */
namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class MachoCartwheel : Cartwheel
    {
        protected override bool isMacho => true;
        // Heavier body, slower pivot — Cartwheel.turnSpeed defaults to 4.
        protected override float turnSpeed => 1.5f;

        protected override string preferredHitboxGroup => "MachoCartwheelGroup";
        protected override float damageCoefficient => PatrickConfig.machoCartwheelDamage.Value;
        protected override float tickInterval => 0.5f;
        protected override float speedMultiplier => 1.2f;
        protected override float maxDurationValue => PatrickConfig.machoCartwheelMaxDuration.Value;
    }
}
