using PatrickMod.Modules;
using System;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickTokens
    {
        // Format a damage coefficient as a percent: 2.0 -> "200%".
        private static string Pct(float coefficient)
        {
            return $"{Math.Round(coefficient * 100f)}%";
        }

        // Format a distance in meters: 5.5 -> "5.5m".
        private static string M(float metres)
        {
            return $"{Math.Round(metres, 1)}m";
        }

        public static void Init()
        {
            AddPatrickTokens();
        }

        public static void AddPatrickTokens()
        {
            string prefix = "LLAMA_PATRICK_";

            string desc = "Patrick is a tough, slow-witted brawler who fights with his belly, his bare hands and the occasional fruit.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine +
                "< ! > Belly Bump knocks enemy projectiles out of the air - swing into incoming fire." + Environment.NewLine + Environment.NewLine +
                "< ! > Pick Up & Throw turns any small enemy into a weapon. Hold the key to carry, let go to throw." + Environment.NewLine + Environment.NewLine +
                "< ! > Cartwheel is both an escape and a lawnmower." + Environment.NewLine + Environment.NewLine +
                "< ! > Belly Flop's shockwave stuns everything around you - use it to get out of a crowd." + Environment.NewLine + Environment.NewLine +
                "< ! > Default skills favor mobility and crowd control. Mix in Macho skills for committed counters, armored charges and precise burst." + Environment.NewLine + Environment.NewLine;

            Language.Add(prefix + "NAME", "Patrick");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Pink Powerhouse");
            Language.Add(prefix + "LORE", "Is mayonnaise an instrument?");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so he left, still not sure where he was.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so he vanished, under a rock somewhere.");

            Language.Add(prefix + "DEFAULT_SKIN_NAME", "Default");
            Language.Add("DEFAULT_SKIN", "Default");
            Language.Add(prefix + "NAKED_SKIN_NAME", "Naked Pat");
            Language.Add(prefix + "MUSTACHE_SKIN_NAME", "Kelp Mustache");
            Language.Add(prefix + "HUNGOVER_SKIN_NAME", "Goober Hangover");

            // --- Shared keyword (appears in several descriptions) ---
            Language.Add(prefix + "KEYWORD_GRAB", Tokens.KeywordText("Grab",
                $"Lift a grabbable enemy within <style=cIsUtility>{M(PatrickConfig.grabReach.Value)}</style> in front of you. Held enemies are <style=cIsUtility>stunned</style> and Patrick moves at <style=cIsUtility>{Pct(0.75f)}</style> speed."));

            // Passive
            Language.Add(prefix + "PASSIVE_NAME", "Starfish Stamina");
            Language.Add(prefix + "PASSIVE_DESCRIPTION", "Patrick can <style=cIsUtility>double jump</style>. Belly Bump <style=cIsUtility>destroys enemy projectiles</style> it touches.");

            // Primary - Belly Bump
            Language.Add(prefix + "PRIMARY_BELLYBUMP_NAME", "Belly Bump");
            Language.Add(prefix + "PRIMARY_BELLYBUMP_DESCRIPTION", $"Swing quickly while sprinting for <style=cIsDamage>{Pct(PatrickConfig.bellyBumpDamage.Value)} damage</style>, <style=cIsUtility>destroying enemy projectiles</style> in reach.");

            // Primary - Macho Belly Bump (grounded only)
            Language.Add(prefix + "PRIMARY_MACHOBELLYBUMP_NAME", "Macho Belly Bump");
            Language.Add(prefix + "PRIMARY_MACHOBELLYBUMP_DESCRIPTION", $"A wider swing that reaches <style=cIsUtility>{M(3.2f)}</style> for <style=cIsDamage>{Pct(PatrickConfig.machoBellyBumpDamage.Value)} damage</style>. Slower attacks and recovery; stops sprinting. Enemy projectiles in reach are <style=cIsDamage>sent back</style> at enemies.");

            // Secondary - Pick Up & Throw
            Language.Add(prefix + "SECONDARY_PICKUP_NAME", "Pick Up & Throw");
            Language.Add(prefix + "SECONDARY_PICKUP_DESCRIPTION", $"<style=cIsUtility>Grab</style> an enemy and hold it overhead. Release to throw it, dealing <style=cIsDamage>{Pct(PatrickConfig.throwDamage.Value)} damage</style> in an area where it lands. With nothing in reach, throw a fruit instead.");

            // Secondary - Hammer Throw (grounded only)
            Language.Add(prefix + "SECONDARY_HAMMER_NAME", "Hammer Throw");
            Language.Add(prefix + "SECONDARY_HAMMER_DESCRIPTION", $"<style=cIsUtility>Grab</style> an enemy and hold to spin for up to <style=cIsUtility>{PatrickConfig.hammerMaxChargeTime.Value}s</style>. Release to hurl it <style=cIsUtility>{M(30)}-{M(70)}</style>, exploding for <style=cIsDamage>{Pct(3f)}-{Pct(PatrickConfig.hammerDamage.Value)} damage</style> in a <style=cIsDamage>{M(2)}-{M(8)}</style> radius for thrown enemies. With nothing to grab, throw a fruit with a fixed <style=cIsUtility>{M(4)}</style> blast. Twice the cooldown of Pick Up & Throw.");

            // Utility - Cartwheel
            Language.Add(prefix + "UTILITY_CARTWHEEL_NAME", "Cartwheel");
            Language.Add(prefix + "UTILITY_CARTWHEEL_DESCRIPTION", $"Hold to cartwheel at <style=cIsUtility>{1.5f}x sprint speed</style> for up to <style=cIsUtility>{PatrickConfig.cartwheelMaxDuration.Value}s</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.cartwheelDamage.Value)} damage</style> to everything you roll through every <style=cIsDamage>{0.5f}s</style>.");

            // Utility - Macho Cartwheel (grounded only)
            Language.Add(prefix + "UTILITY_MACHOCARTWHEEL_NAME", "Macho Cartwheel");
            Language.Add(prefix + "UTILITY_MACHOCARTWHEEL_DESCRIPTION", $"Charge inside a fiery shield at <style=cIsUtility>{1.1f}x sprint speed</style> for up to <style=cIsUtility>{PatrickConfig.machoCartwheelMaxDuration.Value}s</style>, gaining <style=cIsUtility>{80f} armor</style> with limited steering. Deals <style=cIsDamage>{Pct(PatrickConfig.machoCartwheelDamage.Value)} damage</style> every <style=cIsDamage>{0.5f}s</style> in a wider area. Slower and less damaging than Cartwheel; <style=cIsUtility>{8f}s</style> cooldown.");

            // Special - Belly Flop (air)
            Language.Add(prefix + "SPECIAL_BELLYFLOP_NAME", "Belly Flop");
            Language.Add(prefix + "SPECIAL_BELLYFLOP_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Hop up and slam down belly-first for <style=cIsDamage>{Pct(PatrickConfig.flopDamage.Value)} damage</style>. The shockwave spreads to <style=cIsUtility>{M(10)}</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.flopRingDamage.Value)} damage</style> and stunning enemies for <style=cIsUtility>{PatrickConfig.flopStunDuration.Value}s</style>.");

            // Special - Macho Headbutt Flop (grounded only)
            Language.Add(prefix + "SPECIAL_HEADBUTT_NAME", "Macho Headbutt Flop");
            Language.Add(prefix + "SPECIAL_HEADBUTT_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Dive face-first for <style=cIsDamage>{Pct(PatrickConfig.headbuttDamage.Value)} damage</style> within <style=cIsUtility>{M(2.5f)}</style>. Limited air steering and a <style=cIsUtility>{1f}s</style> landing recovery. The shockwave spreads to <style=cIsUtility>{M(6)}</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.headbuttRingDamage.Value)} damage</style> and stunning enemies for <style=cIsUtility>{PatrickConfig.headbuttStunDuration.Value}s</style>. <style=cIsUtility>{10f}s</style> cooldown.");
        }
    }
}
