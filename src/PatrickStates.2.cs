using PatrickMod.Modules;
using PatrickMod.Survivors.Patrick.SkillStates;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(PatrickMain));
            Content.AddEntityState(typeof(PatrickDeath));

            Content.AddEntityState(typeof(BellyBump));
            Content.AddEntityState(typeof(MachoBellyBump));
            Content.AddEntityState(typeof(PickUpTarget));
            Content.AddEntityState(typeof(CarryTarget));
            Content.AddEntityState(typeof(ThrowTarget));
            Content.AddEntityState(typeof(HammerThrowCharge));
            Content.AddEntityState(typeof(HammerThrowRelease));
            Content.AddEntityState(typeof(Cartwheel));
            Content.AddEntityState(typeof(MachoCartwheel));
            Content.AddEntityState(typeof(BellyFlopStart));
            Content.AddEntityState(typeof(BellyFlopFall));
            Content.AddEntityState(typeof(BellyFlopLand));
            Content.AddEntityState(typeof(MachoHeadbuttStart));
            Content.AddEntityState(typeof(MachoHeadbuttFall));
            Content.AddEntityState(typeof(MachoHeadbuttLand));
        }
    }
}
