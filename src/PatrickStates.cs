/*
 * Registers each of Patrick's combat state types by passing it to Content.AddEntityState inside
 * one static Init. The list pairs each default skill with its Macho variant and gives multi-phase
 * skills one type per phase.
 */
using BepInEx.Configuration;
using PatrickMod.Modules;
using PatrickMod.Survivors.Patrick.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(PatrickMain));
            Content.AddEntityState(typeof(PatrickDeath));
            Content.AddEntityState(typeof(BellyBump));
            Content.AddEntityState(typeof(MachoBellyBump));
            // Grabbing uses a pick-up, carry and throw chain, and the hammer throw splits into a
            // charge state and a release state.
            Content.AddEntityState(typeof(PickUpTarget));
            Content.AddEntityState(typeof(CarryTarget));
            Content.AddEntityState(typeof(ThrowTarget));
            Content.AddEntityState(typeof(HammerThrowCharge));
            Content.AddEntityState(typeof(HammerThrowRelease));
            // Mobility, crowd control and area attacks.
            Content.AddEntityState(typeof(Cartwheel));
            Content.AddEntityState(typeof(MachoCartwheel));
            // Belly Flop and Macho Headbutt each register a start, fall and land type, one for
            // each phase of the jump.
            Content.AddEntityState(typeof(BellyFlopStart));
            Content.AddEntityState(typeof(BellyFlopFall));
            Content.AddEntityState(typeof(BellyFlopLand));
            Content.AddEntityState(typeof(MachoHeadbuttStart));
            Content.AddEntityState(typeof(MachoHeadbuttFall));
            Content.AddEntityState(typeof(MachoHeadbuttLand));
        }
    }
}
