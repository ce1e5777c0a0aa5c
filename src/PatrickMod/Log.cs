/*
 * Writes the mod's log lines through the plug-in's BepInEx logger, which PatrickPlugin hands over
 * in Awake.
 */
using BepInEx.Logging;

namespace PatrickMod
{
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        internal static void Info(object data) => logSource.LogInfo(data);
        internal static void Warning(object data) => logSource.LogWarning(data);
        internal static void Error(object data) => logSource.LogError(data);
    }
}
