/*
 * FindTarget always returns null, whatever owner and direction it is given.
 */
using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components
{
    public static class PatrickChestPickup
    {
        public static GameObject FindTarget(CharacterBody owner, Vector3 forward) => null;
    }
}
