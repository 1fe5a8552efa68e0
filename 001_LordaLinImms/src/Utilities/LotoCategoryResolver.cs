using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Which case categories are lockout/tagout (LOTO) permits: the categories named in the instance
/// setting's comma-separated LotoSrCategories, or the LOTO category when the setting is blank.
/// Names match ignoring case and surrounding spaces.
/// </summary>
public static class LotoCategoryResolver
{
    private static readonly IReadOnlyCollection<string> DefaultLotoCategoryNames = ["LOTO"];

    public static IReadOnlyCollection<string> GetLotoCategoryNames(InstanceSetting? instanceSetting)
    {
        var names = instanceSetting?.LotoSrCategories?
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        return names is { Length: > 0 } ? names : DefaultLotoCategoryNames;
    }

    public static bool IsLotoCategory(SRCategory? category, InstanceSetting? instanceSetting)
    {
        var name = category?.Name?.Trim();

        return !string.IsNullOrEmpty(name)
            && GetLotoCategoryNames(instanceSetting).Contains(name, StringComparer.OrdinalIgnoreCase);
    }
}
