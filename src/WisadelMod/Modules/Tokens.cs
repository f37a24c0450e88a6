using R2API;

namespace WisadelMod.Modules
{
    internal static class Tokens
    {
        /// <summary>
        /// The game's form of an achievement's tokens: ACHIEVEMENT_ID_NAME, the id upper-cased.
        /// </summary>
        public static string GetAchievementNameToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_NAME";

        public static string GetAchievementDescriptionToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_DESCRIPTION";
    }

    internal static class Language
    {
        public static void Add(string token, string text) => LanguageAPI.Add(token, text);
    }
}
