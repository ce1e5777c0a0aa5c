/*
 * Puts a language token into the game's language table.
 */
using R2API;

namespace PatrickMod.Modules
{
    internal static class Language
    {
        internal static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}
