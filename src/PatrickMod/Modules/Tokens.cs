/*
 * Formatting helpers for language tokens.
 */
namespace PatrickMod.Modules
{
    internal static class Tokens
    {
        /// <summary>
        /// A keyword popup: the title in the keyword style, the text below it in the sub style.
        /// </summary>
        internal static string KeywordText(string title, string text)
        {
            return $"<style=cKeywordName>{title}</style><style=cSub>{text}</style>";
        }
    }
}
