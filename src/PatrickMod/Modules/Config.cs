/*
 * Binds the mod's settings in the plug-in's config file. Numbers carry their min..max as BepInEx's
 * acceptable range, so a value outside it is clamped when read.
 */
using BepInEx.Configuration;

namespace PatrickMod.Modules
{
    public static class Config
    {
        /// <summary>
        /// The plug-in's config file, assigned by PatrickPlugin.Awake before any setting is bound.
        /// </summary>
        public static ConfigFile MyConfig;

        public static ConfigEntry<float> BindAndOptions(string section, string name, float defaultValue, float min, float max, string description, bool restartRequired)
        {
            return MyConfig.Bind(section, name, defaultValue,
                new ConfigDescription(Describe(description, restartRequired), new AcceptableValueRange<float>(min, max)));
        }

        public static ConfigEntry<bool> BindAndOptions(string section, string name, bool defaultValue, string description, bool restartRequired)
        {
            return MyConfig.Bind(section, name, defaultValue, new ConfigDescription(Describe(description, restartRequired)));
        }

        /// <summary>
        /// A setting read only while the survivor is registered says so in its description.
        /// </summary>
        private static string Describe(string description, bool restartRequired)
        {
            return restartRequired ? description + " (restart required)" : description;
        }
    }
}
