/*
 * The plug-in class the BepInEx loader creates. Awake keeps the instance, hands the logger to Log
 * and the config file to Modules.Config, registers Patrick through PatrickSurvivor, and adds the
 * mod's content pack to the game's content manager.
 */
using BepInEx;
using PatrickMod.Modules;
using PatrickMod.Survivors.Patrick;

namespace PatrickMod
{
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class PatrickPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.llama.PatrickMod";
        public const string MODNAME = "PatrickMod";
        public const string MODVERSION = "1.0.0";

        /// <summary>
        /// Set first in Awake; item displays and the fit table read Info and StartCoroutine
        /// through it.
        /// </summary>
        public static PatrickPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new PatrickSurvivor().Initialize();

            new ContentPacks().Initialize();
        }
    }
}
