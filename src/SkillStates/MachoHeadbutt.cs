/*
 * Headbutt variant of the belly-flop chain. Each class overrides the factory of the one before it,
 * so Start leads to MachoHeadbuttFall and then to MachoHeadbuttLand, while all timing and tracking
 * stay in the base states. The fall steers less. The landing uses a larger contact radius, a
 * longer hold, a knockback-scaled ring that pushes targets outward, and a longer stun that grows
 * with the fall.
 */
using PatrickMod.Survivors.Patrick.Components;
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
        // The knockback ring starts close in.
        protected override float ringStartRadius => 1.5f;
        protected override float ringEndRadius => 10f;
        // Headbutt damage at the impact is dominated by the flat headbuttDamage coefficient,
        // so the per-metre fall multiplier is disabled here; the fall distance scales
        // knockback instead of damage.
        protected override float fallDamageMultiplier =>
            1f;
        protected override float knockbackMultiplier =>
            PatrickFlopRules.Multiplier(scaledDistance, PatrickConfig.machoForcePerMetre.Value);
        /// <summary>
        /// Positive for any multiplier above zero, which also turns on the immediate contact stun
        /// pulse in the base landing.
        /// </summary>
        protected override float ringKnockback => 600f * knockbackMultiplier;
        // Macho stun scales with fall distance: base 1.5s, plus machoStunPerMetre per metre,
        // capped at 6s.
        protected override float stunDuration =>
            Mathf.Min(6f, 1.5f + scaledDistance * PatrickConfig.machoStunPerMetre.Value);
        protected override float ringDamageCoefficient => PatrickConfig.headbuttRingDamage.Value;
        protected override string landSound => "Play_Patrick_FlopMacho";
        protected override float contactRadius => 4.5f;
        /// <summary>
        /// The ring still stops growing at 0.8 s, so the last 0.2 s only holds the body in place.
        /// </summary>
        protected override float landDuration => 1f;
    }
}
