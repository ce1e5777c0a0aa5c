using PatrickMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickUnlockables
    {
        public static UnlockableDef characterUnlockableDef = null;
        public static UnlockableDef masterySkinUnlockableDef = null;

        public static void Init()
        {
        }
    }
}
