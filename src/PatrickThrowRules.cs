/*
 * Computes the damage a thrown enemy deals, summing flat attack damage with a charge-scaled share
 * of the enemy's maximum health.
 */
using System;

namespace PatrickMod.Survivors.Patrick
{
    /// <summary>
    /// Pure damage formula for Patrick's held-enemy attacks.
    /// </summary>
    public static class PatrickThrowRules
    {
        public static float EnemyImpactDamage(float attackDamage, float maximumHealth,
            float hpFraction, float chargeScale)
        {
            // Each negative input counts as zero. For example, 12 attack, 200 health, 0.1 fraction
            // and 0.5 charge give 12 + 200 * 0.1 * 0.5 = 22.
            return Math.Max(0f, attackDamage) +
                   Math.Max(0f, maximumHealth) * Math.Max(0f, hpFraction) *
                   Math.Max(0f, chargeScale);
        }
    }
}
