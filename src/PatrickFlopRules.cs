/*
 * Pure arithmetic for fall scaling: a running downward distance and a linear multiplier, with
 * negative inputs clamped to zero.
 */
using System;

namespace PatrickMod.Survivors.Patrick
{
    // Pure scaling rules kept independent of Unity, Mono.Cecil and Addressables
    // so they can be exercised by plain .NET tests.
    public static class PatrickFlopRules
    {
        /// <summary>
        /// Only drops add: Accumulate(3, 10, 7) = 6, while rising from 7 to 10 keeps 3.
        /// </summary>
        public static float Accumulate(float distance, float previousHeight, float height)
        {
            return Math.Max(0f, distance) + Math.Max(0f, previousHeight - height);
        }

        public static float Multiplier(float distance, float perMetre)
        {
            return 1f + Math.Max(0f, distance) * Math.Max(0f, perMetre);
        }
    }
}
