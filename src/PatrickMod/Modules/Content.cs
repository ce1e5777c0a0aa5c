/*
 * Creates the mod's definitions and gathers everything it adds into the ContentPacks lists, which
 * become the content pack the game loads.
 */
using System;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;

namespace PatrickMod.Modules
{
    /// <summary>
    /// Each Add method appends one object to the matching static list on ContentPacks, and each
    /// CreateAndAdd method builds a definition, appends it the same way and returns it for the
    /// caller to keep. Nothing checks for duplicates, so an object added twice is in its list
    /// twice. The pack takes a snapshot of the lists when the game loads it, so anything added
    /// afterwards is not in it.
    /// </summary>
    internal static class Content
    {
        internal static void AddEntityState(Type entityState) => ContentPacks.entityStates.Add(entityState);
        internal static void AddProjectilePrefab(GameObject prefab) => ContentPacks.projectilePrefabs.Add(prefab);
        internal static void AddCharacterBodyPrefab(GameObject prefab) => ContentPacks.bodyPrefabs.Add(prefab);
        internal static void AddMasterPrefab(GameObject prefab) => ContentPacks.masterPrefabs.Add(prefab);
        internal static void AddSurvivorDef(SurvivorDef survivorDef) => ContentPacks.survivorDefs.Add(survivorDef);
        internal static void AddSkillDef(SkillDef skillDef) => ContentPacks.skillDefs.Add(skillDef);
        internal static void AddSkillFamily(SkillFamily skillFamily) => ContentPacks.skillFamilies.Add(skillFamily);

        /// <summary>
        /// Every setting comes straight from the arguments, and the returned def is the one
        /// registered, so callers keep it to refer to the buff later.
        /// </summary>
        internal static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            ContentPacks.buffDefs.Add(buffDef);
            return buffDef;
        }

        /// <summary>
        /// The effect def only wraps the prefab and is not returned, so callers keep the prefab
        /// itself.
        /// </summary>
        internal static void CreateAndAddEffectDef(GameObject effectPrefab)
        {
            ContentPacks.effectDefs.Add(new EffectDef(effectPrefab));
        }

        internal static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            // The event name serves as both the asset name and the sound event to play, so the two
            // never differ.
            NetworkSoundEventDef soundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            soundEventDef.name = eventName;
            soundEventDef.eventName = eventName;
            ContentPacks.networkSoundEventDefs.Add(soundEventDef);
            return soundEventDef;
        }
    }
}
