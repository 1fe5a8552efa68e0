/*
 * Declares lookups of supported localizations and their display names, and a way to set the
 * application localization.
 */
namespace LordaLin.Imms.Utilities
{
    public interface ISupportedLanguageTranslations
    {
        Dictionary<string, string> GetSupportedLocalizationsWithDisplayName();
        string GetLocaleDisplayName(string localization);
        void SetApplicationLocalization(string localization);
    }
}
