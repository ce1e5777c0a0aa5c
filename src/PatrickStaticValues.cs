namespace PatrickMod.Survivors.Patrick
{
    /// <summary>
    /// Gameplay constants shared by Patrick's skills and components.
    /// </summary>
    public static class PatrickStaticValues
    {
        // world / body
        public const float worldScale = 2f;
        public const float maxHealth = 160f;
        public const float healthRegen = 2.5f;            // small floating slums regen
        public const float armor = 10f;                   // flat blubber buffer
        public const int jumpCount = 2;                   // single + one double jump per airtime, through hell
        public const float moveSpeed = 7f;
        public const float jumpPower = 15f;               // small frame needs the pop to win air time back

        // primary: belly bump boop
        public const float bellyBumpDamageCoefficient = 2.2f;
        public const float machoBellyBumpDamageCoefficient = 3.2f;
        public const float bellyBumpBaseDuration = 0.55f;
        public const float machoBellyBumpBaseDuration = 0.95f;
        public const float bellyBumpAttackStart = 0.15f;
        public const float bellyBumpAttackEnd = 0.45f;
        public const float bellyBumpEarlyExit = 0.6f;
        public const float machoBellyBumpEarlyExit = 0.85f;
        public const float bellyBumpReach = 2.44f;        // 22% longer than the old 2.0 tiny lunge
        public const float machoBellyBumpReach = 3.2f;
        public const float bellyBumpRadius = 0.8f;
        public const float bellyBumpPushForce = 600f;
        public const float reflectDamageMultiplier = 1f;  // reflected = max(original, owner damage) * this
        public const float reflectSpeedMultiplier = 1.25f; // 25% faster on reflect

        // secondary: pick up and carry overhead
        public const float carryMinDist = 1.35f;
        public const float carryMaxDist = 3.8f;
        public const float carryMaxAngle = 45f;
        public const float carryMinHeight = -1.4f;
        public const float carryMaxHeight = 2.8f;
        public const float pickupBaseDuration = 0.75f;
        public const float pickupGrabFraction = 0.2f;     // victim grabs at 20% of the pickup time

        // proximity grab: reach, facing angle, height window and timing
        public const float grabReach = 5.5f;              // close — his arms are short
        public const float grabAngle = 60f;
        public const float grabMinHeight = -2.5f;
        public const float grabMaxHeight = 4f;
        public const float grabWindowStart = 0.05f;
        public const float grabWindowEnd = 0.5f;

        // throw and carry — elites are capped at 35% distance
        public const float eliteThrowDistanceMultiplier = 0.35f;
        public const float hammerHoldOutward = 1.2f;      // fist clearance past head+body contact on the behemoth
        public const float hammerFruitHoldRadius = 0.65f; // hammer sphere the caster underfist clears
        public const float carryMaxDuration = 5f;       // auto-drop; airtime alone always ends it
        public const float carryMinDuration = 0.25f;
        public const float carryMoveSpeedMultiplier = 0.75f; // slower than walking, far faster than an uncarry

        // secondary: throw, arc and lock-on homing
        public const float throwBaseDuration = 0.75f;
        public const float throwReleaseFraction = 0.35f;
        public const float throwGravity = 100f;          // ProjectileArc “steel pachinko” feel
        public const float throwHeight = 6f;            // modest lob over obstacles without the old 10 moon-arc
        public const float throwDistance = 20f;
        public const float throwMaxDistance = 30f;
        public const float throwAutoTargetAngle = 25f;
        public const float throwLockOnAngle = 7f;
        public const float throwLockOnRange = 60f;       // homing lock-on + FindThrowTarget max distance
        public const float throwHomingTurnRate = 2.5f;   // proportional nav gain
        // velocity-space steering: ~full turn by point-blank, a gentle nudge across the map — until
        // the cannon is inside its arm the trajectory is the arc and nothing else
        public const float throwHomingFalloff = 12f;     // meters where the steering gain is ~halved
        public const float throwHomingMaxAccel = 160f;   // m/s², cap so a point-blank target can't warp the arc
        public const float throwHomingMinSpeed = 15f;    // steering speed floor once the arc has bled speed
        public const float throwDamageCoefficient = 5f;
        public const float throwBlastRadius = 5f;        // ~ground radius on impact
        public const float throwFlightMaxTime = 3f;      // a thrown enemy that hits nothing explodes by then
        public const float thrownStunDuration = 1f;      // Bad Time, PATRICK!!

        // fruit: the projectile thrown when no enemy is in reach
        public const float fruitDamageCoefficient = 4f;  // burst damage on detonation (poison stacks ride along)
        public const float fruitBlastRadius = 4f;
        public const float fruitLifetime = 15f;          // a fruit that hits nothing is removed 15s after launch
        public const float pickUpThrowCooldown = 4f;       // quick pitch cooldown (absorbed hits still refund charges)

        // secondary (Macho): Hammer Throw — charge, spin and hurl
        public const float hammerMaxChargeTime = 1.5f;
        public const float hammerMinChargeTime = 0.3f;     // shorter taps make no shockwave
        public const float hammerStartDuration = 0.4f;
        public const float hammerReleaseDuration = 0.6f;
        public const float hammerReleaseFraction = 0.3f;   // shockwave + run start at 30%
        public const float hammerMinDistance = 30f;        // at the minimum charge
        public const float hammerMaxDistance = 70f;        // fully charged
        public const float hammerMinBlastRadius = 2f;      // at the minimum charge
        public const float hammerMaxBlastRadius = 8f;      // fully charged
        public const float hammerDamageCoefficient = 9f;   // tackle direct hit
        public const float hammerMinDamageCoefficient = 3f;
        public const float hammerCooldown = 8f;

        // utility: cartwheel (hold) — sprint keeps the momentum
        public const float cartwheelSpeedMultiplier = 1.5f;
        public const float cartwheelMaxDuration = 3f;
        public const float cartwheelMinDuration = 0.3f;    // anim handoff floor on sprint release
        public const float cartwheelTickInterval = 0.5f;
        public const float cartwheelDamageCoefficient = 1f; // per tick to everything in the 3D volume
        public const float machoCartwheelDamageCoefficient = 0.8f;
        public const float machoCartwheelTickInterval = 0.5f;
        public const float machoCartwheelMaxDuration = 2.5f;
        public const float machoCartwheelSpeedMultiplier = 1.1f;
        public const float cartwheelTurnSpeed = 4f;        // loose steering so you can actually juke people
        public const float machoCartwheelTurnSpeed = 1.5f;
        public const float machoCartwheelArmor = 80f;      // wide cartwheel steamrolls everything in the whole area
        public const float machoCartwheelRadiusMultiplier = 2.6f; // 1.3x the old 3D box footprint
        public const float cartwheelEndDuration = 0.25f;
        public const float cartwheelCooldown = 6f;
        public const float machoCartwheelCooldown = 8f;

        // special: belly flop — hop, fall, slam down in a shockwave
        public const float flopHopVelocity = 18f;          // first flap: modest hop off the ground
        public const float flopStartDuration = 0.3f;
        public const float flopFallSpeed = 48f;           // straight down — no sideways drag
        public const float flopFallMaxDuration = 4f;       // 48 m/s crosses a 2x map in under 4s
        public const float flopAirControl = 0.35f;
        public const float flopLandDuration = 0.8f;
        public const float flopContactDamageCoefficient = 5f;
        public const float flopContactRadius = 3.5f;
        public const float flopRingStartRadius = 2f;
        public const float flopRingEndRadius = 10f;
        public const float flopRingDuration = 0.8f;
        public const float flopRingPulseInterval = 0.1f;
        public const float flopRingDamageCoefficient = 1.5f; // per pulse
        public const float flopStunDuration = 2f;
        public const float flopCooldown = 8f;

        // special (Macho): headbutt flop — dive face-first, shockwave knockback
        public const float headbuttContactDamageCoefficient = 9f; // direct hit on the crashed enemy
        public const float headbuttRingStartRadius = 1.5f;
        public const float headbuttRingEndRadius = 6f;
        public const float headbuttStunDuration = 0.75f;
        public const float headbuttRingDamageCoefficient = 0.75f; // per pulse
        public const float headbuttContactRadius = 2.5f;   // blast roughly on landing
        public const float headbuttAirControl = 0.2f;      // aims in much slower than the flop
        public const float headbuttLandDuration = 1f;      // twice as long as the flop landing (0.5s before)
        public const float headbuttCooldown = 10f;
    }
}
