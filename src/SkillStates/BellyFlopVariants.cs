using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class MachoHeadbuttStart : BellyFlopStart
    {
        protected override string animationState => "belly_face_start";
        protected override BellyFlopFall CreateFallState() => new MachoHeadbuttFall();
    }

    public class MachoHeadbuttFall : BellyFlopFall
    {
        protected override string animationState => "belly_face_fall";
        protected override BellyFlopLand CreateLandState() => new MachoHeadbuttLand();
        protected override float airControl => 0.2f;
    }

    public class MachoHeadbuttLand : BellyFlopLand
    {
        protected override string animationState => "belly_face_land";
        protected override float contactDamageCoefficient => PatrickConfig.headbuttDamage.Value;
        protected override float ringStartRadius => 1.5f;
        protected override float ringEndRadius => 6f;
        protected override float stunDuration => PatrickConfig.headbuttStunDuration.Value;
        protected override float ringDamageCoefficient => PatrickConfig.headbuttRingDamage.Value;
        protected override string landSound => "Play_Patrick_FlopMacho";
        protected override float contactRadius => 2.5f;
        protected override float landDuration => 1f;
    }
}
