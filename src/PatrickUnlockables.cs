/*
 * Exposes two public static unlock definitions for other code to read. Init assigns neither of
 * them, so both stay null after it runs.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickUnlockables
    {
        public static UnlockableDef characterUnlockableDef;
        public static UnlockableDef masterySkinUnlockableDef;

        public static void Init() {}
    }
}
