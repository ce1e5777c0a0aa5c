/*
 * Binds Patrick's balance settings under one section and keeps each entry in a static field that
 * other code reads. Init must run before any field is read, because every field stays null until
 * it is assigned here. After binding, a stored revision number runs a one-time migration. It moves
 * any setting that still holds a value older releases shipped as a default onto the current
 * default, and it keeps any other value.
 */
using BepInEx.Configuration;
using PatrickMod.Modules;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickConfig
    {
        /// <summary>
        /// Null until Init assigns it, like every entry below.
        /// </summary>
        public static ConfigEntry<float> maxHealth;
        public static ConfigEntry<float> bellyBumpDamage;
        public static ConfigEntry<float> machoBellyBumpDamage;
        public static ConfigEntry<bool> bellyBumpDeflects;
        public static ConfigEntry<float> throwDamage;
        public static ConfigEntry<float> fruitDamageBoost;
        public static ConfigEntry<float> enemyThrowHealthFraction;
        public static ConfigEntry<float> carryMaxDuration;
        public static ConfigEntry<float> grabReach;
        public static ConfigEntry<bool> grabBosses;
        public static ConfigEntry<float> eliteThrowDistance;
        public static ConfigEntry<float> hammerDamage;
        public static ConfigEntry<float> hammerMaxChargeTime;
        public static ConfigEntry<float> cartwheelDamage;
        public static ConfigEntry<float> machoCartwheelDamage;
        public static ConfigEntry<float> cartwheelMaxDuration;
        public static ConfigEntry<float> machoCartwheelMaxDuration;
        public static ConfigEntry<float> flopMaxScalingDistance;
        public static ConfigEntry<float> flopDamagePerMetre;
        public static ConfigEntry<float> machoStunPerMetre;
        public static ConfigEntry<float> machoForcePerMetre;
        public static ConfigEntry<float> flopDamage;
        public static ConfigEntry<float> flopStunDuration;
        public static ConfigEntry<float> flopRingDamage;
        public static ConfigEntry<float> headbuttDamage;
        public static ConfigEntry<float> headbuttRingDamage;

        public static void Init()
        {
            string section = "Patrick";

            // The defaults given in these bindings are the current ones, and the migration below
            // compares stored values against older defaults. If a default here changes without a
            // new migration step, existing configuration files keep the value they already store.
            maxHealth = Config.BindAndOptions(section, "Max Health", 160f, 50f, 400f,
                "Base max health", true);
            bellyBumpDamage = Config.BindAndOptions(section, "Belly Bump Damage", 2.2f, 0f, 10f,
                "Damage coefficient per Belly Bump hit (2 = 200%)", false);
            machoBellyBumpDamage = Config.BindAndOptions(section, "Macho Belly Bump Damage", 3.2f, 0f, 10f,
                "Damage coefficient per Macho Belly Bump hit", false);
            bellyBumpDeflects = Config.BindAndOptions(section, "Belly Bump Deflects Projectiles", true,
                "Belly Bump destroys enemy projectiles in its hitbox; Macho Belly Bump sends them back", false);
            throwDamage = Config.BindAndOptions(section, "Throw Damage", 5f, 0f, 20f,
                "Base damage coefficient of normal throw; fruit also uses Fruit Damage Multiplier, enemies add maximum-HP damage", false);
            fruitDamageBoost = Config.BindAndOptions(section, "Fruit Damage Multiplier", 1.4f, 1f, 5f,
                "Fruit-only damage multiplier for both throws; Freezy Fruit retains its 50% tradeoff", false);
            enemyThrowHealthFraction = Config.BindAndOptions(section, "Enemy Throw Health Fraction", 0.1f, 0f, 0.5f,
                "Fraction of thrown enemy maximum health added to impact damage; Hammer scales this contribution with charge", false);
            grabReach = Config.BindAndOptions(section, "Grab Reach", 5.5f, 2f, 15f,
                "Metres from Patrick to the edge of an enemy he can pick up", false);
            grabBosses = Config.BindAndOptions(section, "Grab Teleporter Bosses", true,
                "Allow grabbing non-champion monsters that belong to a boss group (e.g. a Lemurian horde). Champions like Beetle Queen are never grabbable", false);
            eliteThrowDistance = Config.BindAndOptions(section, "Elite Throw Distance", 0.35f, 0.05f, 1f,
                "Elite enemies are thrown this fraction of the normal distance (Pick Up & Throw and Hammer Throw)", false);
            carryMaxDuration = Config.BindAndOptions(section, "Carry Max Duration", 5f, 1f, 20f,
                "Seconds Patrick can hold an enemy before throwing it automatically", false);
            hammerDamage = Config.BindAndOptions(section, "Hammer Throw Damage", 9f, 0f, 30f,
                "Damage coefficient of the Hammer Throw impact blast at full charge (minimum charge deals 300%)", false);
            hammerMaxChargeTime = Config.BindAndOptions(section, "Hammer Throw Max Charge", 1.5f, 0.5f, 5f,
                "Seconds of spinning for a full-power Hammer Throw", false);
            cartwheelDamage = Config.BindAndOptions(section, "Cartwheel Damage", 1f, 0f, 10f,
                "Damage coefficient per Cartwheel contact tick (every 0.5 s)", false);
            machoCartwheelDamage = Config.BindAndOptions(section, "Macho Cartwheel Damage", 0.8f, 0f, 10f,
                "Damage coefficient per Macho Cartwheel contact tick (every 0.5 s)", false);
            cartwheelMaxDuration = Config.BindAndOptions(section, "Cartwheel Max Duration", 3f, 0.5f, 10f,
                "Max seconds a Cartwheel can be held", false);
            machoCartwheelMaxDuration = Config.BindAndOptions(section, "Macho Cartwheel Max Duration", 2.5f, 0.5f, 10f,
                "Max seconds a Macho Cartwheel can be held", false);
            flopMaxScalingDistance = Config.BindAndOptions(section, "Flop Max Scaling Distance", 60f, 0f, 200f,
                "Maximum downward metres counted after special activation; no pre-activation falling is counted", false);
            // The description reads 0.15 as +15% of base damage per metre; with the 60 m default
            // cap, PatrickFlopRules.Multiplier(60, 0.15) = 1 + 60 × 0.15 = 10.
            flopDamagePerMetre = Config.BindAndOptions(section, "Belly Flop Damage Per Metre", 0.15f, 0f, 1f,
                "Additional multiplier per downward metre for normal Flop impact and shockwave (0.15 = +15% of base damage per metre)", false);
            // At the defaults the 6 s cap in the description is reached exactly at the 60 m limit:
            // 1.5 + 60 × 0.075 = 6.
            machoStunPerMetre = Config.BindAndOptions(section, "Macho Flop Stun Per Metre", 0.075f, 0f, 0.5f,
                "Stun seconds added per downward metre to Macho's 1.5s base stun; capped at 6s", false);
            machoForcePerMetre = Config.BindAndOptions(section, "Macho Flop Force Per Metre", 0.15f, 0f, 1f,
                "Additional impact and shockwave knockback multiplier per downward metre; Macho damage does not scale with falling", false);
            flopDamage = Config.BindAndOptions(section, "Belly Flop Damage", 5f, 0f, 20f,
                "Damage coefficient of the Belly Flop contact hit", false);
            flopStunDuration = Config.BindAndOptions(section, "Belly Flop Stun Duration", 2f, 0f, 10f,
                "Seconds the Belly Flop shockwave stuns (the GameCube game uses 5)", false);
            flopRingDamage = Config.BindAndOptions(section, "Belly Flop Shockwave Damage", 1.5f, 0f, 10f,
                "Damage coefficient the Belly Flop shockwave deals to each enemy it reaches", false);
            headbuttDamage = Config.BindAndOptions(section, "Macho Headbutt Flop Damage", 6.5f, 0f, 30f,
                "Damage coefficient of the Macho Headbutt Flop contact hit", false);
            headbuttRingDamage = Config.BindAndOptions(section, "Macho Headbutt Flop Shockwave Damage", 0.75f, 0f, 10f,
                "Damage coefficient the Macho Headbutt Flop shockwave deals to each enemy it reaches", false);

            // An int counter kept beside the settings. A file that was never migrated reads the
            // default 0, so every step below runs on it, including on a fresh install where the
            // checks find nothing to change.
            var balanceRevision = Config.MyConfig.Bind(section, "Balance Revision", 0,
                "Tracks migration of shipped balance defaults. Leave this value unchanged.");
            // Steps are cumulative and ordered: revision 0 runs this block and the next, revision
            // 1 runs only the next, and revision 2 runs neither. Each step raises the counter
            // after its upgrades, so a value set later by the user is never migrated again.
            if (balanceRevision.Value < 1)
            {
                UpgradeDefault(machoBellyBumpDamage, 4f, 3.2f);
                UpgradeDefault(hammerDamage, 10f, 9f);
                UpgradeDefault(machoCartwheelDamage, 1.5f, 0.8f);
                // Headbutt damage appears in both steps because it had two earlier defaults. A
                // revision-0 file holding 10 becomes 6.5 here, then the second step skips it since
                // 6.5 ≠ 9. A revision-0 file holding 9 is skipped here and caught by the second
                // step.
                UpgradeDefault(headbuttDamage, 10f, 6.5f);
                UpgradeDefault(headbuttRingDamage, 1f, 0.75f);
                balanceRevision.Value = 1;
            }
            if (balanceRevision.Value < 2)
            {
                UpgradeDefault(headbuttDamage, 9f, 6.5f);
                balanceRevision.Value = 2;
            }
        }

        /// <summary>
        /// Treats a value equal to a former default as an untouched setting and moves it to the new
        /// default. Any other value is kept. A user who chose the old number on purpose cannot be
        /// told apart and is moved too.
        /// </summary>
        private static void UpgradeDefault(ConfigEntry<float> entry, float oldDefault, float newDefault)
        {
            // Exact float equality: a stored 4 matches 4f, while 4.01 is treated as the user's
            // choice.
            if (entry.Value == oldDefault)
            {
                entry.Value = newDefault;
            }
        }
    }
}
