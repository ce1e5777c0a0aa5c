/*
 * Registers Patrick's display strings with Language.Add under keys built from a shared prefix.
 * Skill descriptions embed numbers read from PatrickConfig, formatted as percentages or metres by
 * two small helpers. Config values are read once, when AddPatrickTokens runs, so the stored text
 * does not follow later config changes unless the method runs again.
 */
using System;
using UnityEngine;
using PatrickMod.Modules;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickTokens
    {
        public static void Init()
        {
            AddPatrickTokens();
        }

        /// <summary>
        /// Turns a damage coefficient into a whole percentage. Math.Round uses round-half-to-even,
        /// so 2.5 gives "250%" and 0.125 gives 12.5, which rounds down to "12%".
        /// </summary>
        private static string Pct(float coefficient) => $"{Math.Round(coefficient * 100f)}%";
        /// <summary>
        /// Rounds to one decimal place. Whole values print without a trailing zero, so 10 gives
        /// "10m" and 3.25 gives "3.2m".
        /// </summary>
        private static string M(float metres) => $"{Math.Round(metres, 1)}m";

        public static void AddPatrickTokens()
        {
            // Every key below starts with this prefix except the bare "DEFAULT_SKIN" key.
            string prefix = "LLAMA_PATRICK_";
            // Each tip line is preceded by two NewLines, which leaves a blank line between tips in
            // the description.
            string desc =
                "Patrick is a tough, slow-witted brawler who fights with his belly, his bare hands and the occasional fruit." +
                "<color=#CCD3E0>" + Environment.NewLine +
                Environment.NewLine + "< ! > Belly Bump knocks enemy projectiles out of the air - swing into incoming fire." +
                Environment.NewLine + Environment.NewLine + "< ! > Pick Up & Throw turns any small enemy into a weapon. Hold the key to carry, let go to throw." +
                Environment.NewLine + Environment.NewLine + "< ! > Cartwheel is both an escape and a lawnmower." +
                Environment.NewLine + Environment.NewLine + "< ! > Belly Flop's shockwave stuns everything around you - use it to get out of a crowd." +
                Environment.NewLine + Environment.NewLine + "< ! > Default skills favor mobility and crowd control. Mix in Macho skills for committed counters, armored charges and precise burst." +
                Environment.NewLine + Environment.NewLine;

            Language.Add($"{prefix}NAME", "Patrick");
            Language.Add($"{prefix}DESCRIPTION", desc);
            Language.Add($"{prefix}SUBTITLE", "The Pink Powerhouse");
            Language.Add($"{prefix}LORE", "Is mayonnaise an instrument?");
            Language.Add($"{prefix}OUTRO_FLAVOR", "..and so he left, still not sure where he was.");
            Language.Add($"{prefix}OUTRO_FAILURE", "..and so he vanished, under a rock somewhere.");

            Language.Add($"{prefix}DEFAULT_SKIN_NAME", "Default");
            // This key has no prefix, so it is a global key rather than one scoped to Patrick.
            Language.Add("DEFAULT_SKIN", "Default");
            Language.Add($"{prefix}NAKED_SKIN_NAME", "Naked Pat");
            Language.Add($"{prefix}MUSTACHE_SKIN_NAME", "Kelp Mustache");
            Language.Add($"{prefix}HUNGOVER_SKIN_NAME", "Goober Hangover");

            // The grab range comes from config and is rounded to one decimal place by M. The 75%
            // carry speed is the carry move speed multiplier that the stat hook applies.
            Language.Add($"{prefix}KEYWORD_GRAB", Tokens.KeywordText(
                "Grab",
                $"Lift a grabbable enemy within <style=cIsUtility>{M(PatrickConfig.grabReach.Value)}</style> in front of you. Held enemies are <style=cIsUtility>stunned</style> and Patrick moves at <style=cIsUtility>{Pct(PatrickStaticValues.carryMoveSpeedMultiplier)}</style> speed."));

            // Fruit modifier text (applied to throws).
            Language.Add($"{prefix}FRUIT_WATERMELON_NAME", "Watermelon");
            // Both fruit descriptions are plain literals, so none of their numbers come from
            // config.
            Language.Add($"{prefix}FRUIT_WATERMELON_DESCRIPTION",
                "Fruit deals full damage. The 4m blast heals Patrick and allies for 15% maximum health. If it damages no enemy, it scatters 3-5 healing orbs outward, each healing 5% maximum health. Patrick and allies can collect them for 10s. Healing uses normal healing modifiers. Both throws have a 4s base cooldown after use.");
            Language.Add($"{prefix}FRUIT_FREEZY_NAME", "Freezy Fruit");
            Language.Add($"{prefix}FRUIT_FREEZY_DESCRIPTION",
                "Fruit deals 50% of Watermelon damage and freezes susceptible enemies in a 6m radius for 3s. No healing orbs or direct healing. Both throws have a 4s base cooldown after use.");

            Language.Add($"{prefix}PASSIVE_NAME", "Passive TBD");
            Language.Add($"{prefix}PASSIVE_DESCRIPTION", "Survivability passive pending design and playtesting.");

            Language.Add(prefix + "PRIMARY_BELLYBUMP_NAME", "Belly Bump");
            // The config coefficient shows as a percentage, so a value of 2.5 appears as "250%
            // damage".
            Language.Add(prefix + "PRIMARY_BELLYBUMP_DESCRIPTION", $"Swing quickly while sprinting for <style=cIsDamage>{Pct(PatrickConfig.bellyBumpDamage.Value)} damage</style>, <style=cIsUtility>destroying enemy projectiles</style> in reach.");

            Language.Add(prefix + "PRIMARY_MACHOBELLYBUMP_NAME", "Macho Belly Bump");
            Language.Add(prefix + "PRIMARY_MACHOBELLYBUMP_DESCRIPTION", $"A wider swing that reaches <style=cIsUtility>{M(3.2f)}</style> for <style=cIsDamage>{Pct(PatrickConfig.machoBellyBumpDamage.Value)} damage</style>. Slower attacks and recovery; stops sprinting. Enemy projectiles in reach are <style=cIsDamage>sent back</style> at enemies.");

            Language.Add(prefix + "SECONDARY_PICKUP_NAME", "Pick Up & Throw");
            // Fruit damage is the product of two config values. For example, a throw damage of 3
            // and a fruit boost of 1.5 give 4.5, shown as "450%".
            Language.Add(prefix + "SECONDARY_PICKUP_DESCRIPTION", $"<style=cIsUtility>Grab</style> an enemy and hold it overhead. Release to throw for <style=cIsDamage>{Pct(PatrickConfig.throwDamage.Value)} damage + {Pct(PatrickConfig.enemyThrowHealthFraction.Value)} of its maximum health</style> in an area. With no enemy in reach, carry and throw your selected fruit. Fruit deals <style=cIsDamage>{Pct(PatrickConfig.throwDamage.Value * PatrickConfig.fruitDamageBoost.Value)}</style> before the selected fruit's modifier. <style=cIsUtility>4s cooldown</style> after the throw ends.");

            Language.Add(prefix + "SECONDARY_HAMMER_NAME", "Hammer Throw");
            // Only the charge time, the upper damage bound and the health fraction come from
            // config. The 30-70m range, the 300% lower bound and the blast radii come from
            // PatrickStaticValues, as in the throw itself. The charge time is interpolated raw,
            // with no rounding or unit helper.
            Language.Add(prefix + "SECONDARY_HAMMER_DESCRIPTION", $"<style=cIsUtility>Grab</style> an enemy and hold to spin for up to <style=cIsUtility>{PatrickConfig.hammerMaxChargeTime.Value}s</style>. Release to hurl it <style=cIsUtility>{M(PatrickStaticValues.hammerMinDistance)}-{M(PatrickStaticValues.hammerMaxDistance)}</style> for <style=cIsDamage>{Pct(PatrickStaticValues.hammerMinDamageCoefficient)}-{Pct(PatrickConfig.hammerDamage.Value)} damage</style>, plus up to <style=cIsDamage>{Pct(PatrickConfig.enemyThrowHealthFraction.Value)} of its maximum health</style>, scaling with charge. Enemy blast radius: <style=cIsUtility>{M(PatrickStaticValues.hammerMinBlastRadius)}-{M(PatrickStaticValues.hammerMaxBlastRadius)}</style>. With no enemy in reach, use a charged fruit throw with <style=cIsDamage>{Pct(PatrickConfig.fruitDamageBoost.Value)} normal fruit damage</style> and a fixed <style=cIsUtility>{M(PatrickStaticValues.fruitBlastRadius)}</style> blast (6m with Freezy Fruit). <style=cIsUtility>4s cooldown</style> after the throw ends.");

            Language.Add($"{prefix}UTILITY_CARTWHEEL_NAME", "Cartwheel");
            // Float literals such as 1.5f and 0.5f interpolate with default formatting, appearing
            // as "1.5" and "0.5".
            Language.Add($"{prefix}UTILITY_CARTWHEEL_DESCRIPTION", $"Hold to cartwheel at <style=cIsUtility>{1.5f}x current sprint speed</style> for up to <style=cIsUtility>{PatrickConfig.cartwheelMaxDuration.Value}s</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.cartwheelDamage.Value)} damage</style> to everything you roll through every <style=cIsDamage>{0.5f}s</style>.");

            Language.Add($"{prefix}UTILITY_MACHOCARTWHEEL_NAME", "Macho Cartwheel");
            // Whole-valued float literals such as 80f and 6f print without decimals, as "80" and
            // "6".
            Language.Add($"{prefix}UTILITY_MACHOCARTWHEEL_DESCRIPTION", $"Charge inside a fiery shield at <style=cIsUtility>{1.2f}x current sprint speed</style> for up to <style=cIsUtility>{PatrickConfig.machoCartwheelMaxDuration.Value}s</style>, gaining <style=cIsUtility>{80f} armor</style> with limited steering. Deals <style=cIsDamage>{Pct(PatrickConfig.machoCartwheelDamage.Value)} damage</style> every <style=cIsDamage>{0.5f}s</style> in a wider area. Slower and less damaging than Cartwheel; <style=cIsUtility>{6f}s</style> cooldown.");

            Language.Add($"{prefix}SPECIAL_BELLYFLOP_NAME", "Belly Flop");
            // The per-metre bonus is a fraction of base damage, so 0.1 reads as "10%". The
            // distance cap comes from the same config entry that the headbutt text uses.
            Language.Add($"{prefix}SPECIAL_BELLYFLOP_DESCRIPTION", $"<style=cIsDamage>Stunning</style>. Hop up and slam down belly-first for <style=cIsDamage>{Pct(PatrickConfig.flopDamage.Value)} damage</style>. The shockwave spreads to <style=cIsUtility>{M(10f)}</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.flopRingDamage.Value)} damage</style> and stunning enemies for <style=cIsUtility>{PatrickConfig.flopStunDuration.Value}s</style>. Impact and shockwave gain <style=cIsDamage>{Pct(PatrickConfig.flopDamagePerMetre.Value)} of their base damage per metre fallen after activation</style>, up to {M(PatrickConfig.flopMaxScalingDistance.Value)}.");

            Language.Add(prefix + "SPECIAL_HEADBUTT_NAME", "Macho Headbutt Flop");
            // The stun-per-metre value prints as raw seconds, while force-per-metre goes through
            // Pct. Because flopMaxScalingDistance also appears in the Belly Flop text, changing it
            // alters both descriptions.
            Language.Add(prefix + "SPECIAL_HEADBUTT_DESCRIPTION", $"Dive face-first for <style=cIsDamage>{Pct(PatrickConfig.headbuttDamage.Value)} damage</style> within <style=cIsUtility>{M(4.5f)}</style>. Limited air steering and a <style=cIsUtility>{1f}s</style> landing recovery. The shockwave spreads to <style=cIsUtility>{M(10f)}</style>, dealing <style=cIsDamage>{Pct(PatrickConfig.headbuttRingDamage.Value)} damage</style> and <style=cIsUtility>stunning for 1.5s + {PatrickConfig.machoStunPerMetre.Value}s per metre fallen</style> (maximum 6s). Impact and shockwave knockback gain {Pct(PatrickConfig.machoForcePerMetre.Value)} per metre, up to {M(PatrickConfig.flopMaxScalingDistance.Value)}. Falling increases control instead of damage. <style=cIsUtility>{10f}s</style> cooldown.");
        }
    }
}
