// Stand-in for R2API, the game's modding API: prefab cloning, the stat hook and language tokens,
// written plainly from what PatrickMod calls.
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy of the object that lives outside the scene, as a prefab, under the new name.</summary>
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true)
        {
            var clone = (GameObject)World.Clone(original, null, null, null, false);
            clone.name = name;
            return clone;
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float armorAdd;
            public float moveSpeedReductionMultAdd;
        }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        internal static void Raise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }
}
