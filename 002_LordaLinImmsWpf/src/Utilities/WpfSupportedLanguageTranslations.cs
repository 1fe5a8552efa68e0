/*
 * Lists the supported cultures with English first and stores a chosen locale name in a file in an
 * app-specific folder under the roaming application data directory. GetLocales yields "en" once
 * and then each configured language whose culture differs from it.
 * GetSupportedLocalizationsWithDisplayName maps each culture name to its display name.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WpfSupportedLanguageTranslations : ISupportedLanguageTranslations
{
    private readonly ILogger logger = Logging.GetLogger<WpfSupportedLanguageTranslations>();

    public Dictionary<string, string> GetSupportedLocalizationsWithDisplayName() =>
        GetLocales().ToDictionary(cultureInfo => cultureInfo.Name, cultureInfo => cultureInfo.DisplayName);

    public string GetLocaleDisplayName(string localization) => new CultureInfo(localization).DisplayName;

    public void SetApplicationLocalization(string localization)
    {
        try
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "com.lordalin.mobile.zenvivan");
            Directory.CreateDirectory(path);
            // Only the name is written; nothing here changes the running culture. IO failures are
            // logged, not thrown.
            File.WriteAllText(Path.Combine(path, AppConstants.ApplicationLocalizationStorageFile), localization);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to set application localization: {Localization}", localization);
        }
    }

    public static IEnumerable<CultureInfo> GetLocales()
    {
        yield return new CultureInfo("en");
        foreach (string language in AppConstants.SupportedLanguages)
        {
            // An "en" entry in the configured list is skipped, because English was already yielded
            // first.
            if (!Equals(new CultureInfo(language), new CultureInfo("en")))
            {
                yield return new CultureInfo(language);
            }
        }
    }
}
