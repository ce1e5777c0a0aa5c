/*
 * Upgraded belly bump that reuses every step of the base swing. It takes its own hitbox group,
 * animation, damage and sound, a longer 0.95 s swing with a later 0.85 early exit, and passes true
 * for the projectile flag when deflecting.
 */
using PatrickMod.Survivors.Patrick.Components;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick.SkillStates
{
    public class MachoBellyBump : BellyBump
    {
        protected override string preferredHitboxGroup => "MachoBellyGroup";
        protected override string animationState => "spin_attack_upgrade";
        protected override float damageCoefficientValue => PatrickConfig.machoBellyBumpDamage.Value;
        protected override bool reflectsProjectiles => true;
        protected override string swingSound => "Play_Patrick_SpinAttackMacho";
        protected override float baseDurationValue => 0.95f;
        protected override float earlyExitValue => 0.85f;
    }
}
