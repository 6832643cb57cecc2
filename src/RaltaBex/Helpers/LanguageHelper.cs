/*
 * Looks up English display strings by key and falls back to the key itself; the title variant
 * returns its first argument.
 */
namespace RaltaBex.Helpers
{
    public static class LanguageHelper
    {
        public static string GetLocalized(string name)
        {
            // A null key returns null, and an unknown key returns unchanged.
            if (name == null) { return name; }
            if (Language.LanguageEn.ContainsKey(name)) { return Language.LanguageEn[name]; }
            return name;
        }

        public static string GetLocalizedTitle(string enTitle, string nlTitle)
        {
            return enTitle;
        }
    }
}
