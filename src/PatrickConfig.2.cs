using BepInEx.Configuration;
using PatrickMod.Modules;

namespace PatrickMod.Survivors.Patrick
{
    public static class PatrickConfig
    {
        public static ConfigEntry<float> maxHealth;
        public static ConfigEntry<float> bellyBumpDamage;
        public static ConfigEntry<float> machoBellyBumpDamage;
        public static ConfigEntry<bool> bellyBumpDeflects;
        public static ConfigEntry<float> throwDamage;
        public static ConfigEntry<float> carryMaxDuration;
        public static ConfigEntry<float> grabReach; // distance to the edge of an enemy that can be picked up
        public static ConfigEntry<bool> grabBosses; // non-champion monsters in a boss group are grabbable
        public static ConfigEntry<float> eliteThrowDistance; // elites are thrown only this fraction of the normal distance
        public static ConfigEntry<float> hammerDamage;
        public static ConfigEntry<float> hammerMaxChargeTime;
        public static ConfigEntry<float> cartwheelDamage;
        public static ConfigEntry<float> machoCartwheelDamage;
        public static ConfigEntry<float> cartwheelMaxDuration;
        public static ConfigEntry<float> machoCartwheelMaxDuration;
        public static ConfigEntry<float> flopDamage;
        public static ConfigEntry<float> flopStunDuration;
        public static ConfigEntry<float> flopRingDamage;
        public static ConfigEntry<float> headbuttDamage;
        public static ConfigEntry<float> headbuttStunDuration;
        public static ConfigEntry<float> headbuttRingDamage;

        public static void Init()
        {
            string section = "Patrick";

            maxHealth = Config.BindAndOptions(section, "Max Health", 160f,
                50f, 400f, "Base max health", restartRequired: true);
            bellyBumpDamage = Config.BindAndOptions(section, "Belly Bump Damage", 2.2f,
                0f, 10f, "Damage coefficient per Belly Bump hit (2 = 200%)");
            machoBellyBumpDamage = Config.BindAndOptions(section, "Macho Belly Bump Damage", 3.2f,
                0f, 10f, "Damage coefficient per Macho Belly Bump hit");
            bellyBumpDeflects = Config.BindAndOptions(section, "Belly Bump Deflects Projectiles", true,
                "Belly Bump destroys enemy projectiles in its hitbox; Macho Belly Bump sends them back");
            throwDamage = Config.BindAndOptions(section, "Throw Damage", 5f,
                0f, 20f, "Damage coefficient of a thrown enemy's / fruit's impact blast");
            grabReach = Config.BindAndOptions(section, "Grab Reach", 5.5f,
                2f, 15f, "Metres from Patrick to the edge of an enemy he can pick up");
            grabBosses = Config.BindAndOptions(section, "Grab Teleporter Bosses", true,
                "Allow grabbing non-champion monsters that belong to a boss group (e.g. a Lemurian horde). Champions like Beetle Queen are never grabbable");
            eliteThrowDistance = Config.BindAndOptions(section, "Elite Throw Distance", 0.35f,
                0.05f, 1f, "Elite enemies are thrown this fraction of the normal distance (Pick Up & Throw and Hammer Throw)");
            carryMaxDuration = Config.BindAndOptions(section, "Carry Max Duration", 5f,
                1f, 20f, "Seconds Patrick can hold an enemy before throwing it automatically");
            hammerDamage = Config.BindAndOptions(section, "Hammer Throw Damage", 9f,
                0f, 30f, "Damage coefficient of the Hammer Throw impact blast at full charge (minimum charge deals 300%)");
            hammerMaxChargeTime = Config.BindAndOptions(section, "Hammer Throw Max Charge", 1.5f,
                0.5f, 5f, "Seconds of spinning for a full-power Hammer Throw");
            cartwheelDamage = Config.BindAndOptions(section, "Cartwheel Damage", 1f,
                0f, 10f, "Damage coefficient per Cartwheel contact tick (every 0.5 s)");
            machoCartwheelDamage = Config.BindAndOptions(section, "Macho Cartwheel Damage", 0.8f,
                0f, 10f, "Damage coefficient per Macho Cartwheel contact tick (every 0.5 s)");
            cartwheelMaxDuration = Config.BindAndOptions(section, "Cartwheel Max Duration", 3f,
                0.5f, 10f, "Max seconds a Cartwheel can be held");
            machoCartwheelMaxDuration = Config.BindAndOptions(section, "Macho Cartwheel Max Duration", 2.5f,
                0.5f, 10f, "Max seconds a Macho Cartwheel can be held");
            flopDamage = Config.BindAndOptions(section, "Belly Flop Damage", 5f,
                0f, 20f, "Damage coefficient of the Belly Flop contact hit");
            flopStunDuration = Config.BindAndOptions(section, "Belly Flop Stun Duration", 2f,
                0f, 10f, "Seconds the Belly Flop shockwave stuns (the GameCube game uses 5)");
            flopRingDamage = Config.BindAndOptions(section, "Belly Flop Shockwave Damage", 1.5f,
                0f, 10f, "Damage coefficient the Belly Flop shockwave deals to each enemy it reaches");
            headbuttDamage = Config.BindAndOptions(section, "Macho Headbutt Flop Damage", 9f,
                0f, 30f, "Damage coefficient of the Macho Headbutt Flop contact hit");
            headbuttStunDuration = Config.BindAndOptions(section, "Macho Headbutt Flop Stun Duration", 0.75f,
                0f, 10f, "Seconds the short-range Macho Headbutt Flop shockwave stuns");
            headbuttRingDamage = Config.BindAndOptions(section, "Macho Headbutt Flop Shockwave Damage", 0.75f,
                0f, 10f, "Damage coefficient the Macho Headbutt Flop shockwave deals to each enemy it reaches");

            // Earlier defaults are upgraded once to the current ones; entries that
            // hold any other value are left untouched.
            ConfigEntry<int> revision = Config.MyConfig.Bind(
                section,
                "Balance Revision",
                0,
                "Tracks migration of shipped balance defaults. Leave this value unchanged.");
            if (revision.Value < 1)
            {
                UpgradeDefault(machoBellyBumpDamage, 4f, 3.2f);
                UpgradeDefault(hammerDamage, 10f, 9f);
                UpgradeDefault(machoCartwheelDamage, 1.5f, 0.8f);
                UpgradeDefault(headbuttDamage, 10f, 9f);
                UpgradeDefault(headbuttStunDuration, 3f, 0.75f);
                UpgradeDefault(headbuttRingDamage, 1f, 0.75f);
                revision.Value = 1;
            }
        }

        private static void UpgradeDefault(ConfigEntry<float> entry, float oldDefault, float newDefault)
        {
            if (entry.Value == oldDefault)
                entry.Value = newDefault;
        }
    }
}
