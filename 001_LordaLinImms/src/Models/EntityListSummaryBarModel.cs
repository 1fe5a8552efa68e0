/*
 * Builds the one-line count summary shown above an entity list from counts and flags that callers
 * set.
 */
namespace LordaLin.Imms.Models;

public sealed class EntityListSummaryBarModel
{
    public string? EntityNamePlural { get; set; } = null;

    public int ShownItemsCount { get; set; } = 0;

    public int OpenItemsCount { get; set; } = 0;

    public int HiddenByFiltersItemsCount { get; set; } = 0;

    public bool HideOpenCountInfo { get; set; } = false;

    /// <summary>
    /// The shown count always appears. The open count is left out when HideOpenCountInfo is set,
    /// and the hidden count appears only when above zero. For example, 5 shown, 2 open and 3 hidden
    /// give "Matching &lt;plural&gt;: 5, Open: 2 (3 hidden…)", with each label taken from
    /// AppResources.
    /// </summary>
    public string GetSummaryText()
    {
        var summaryText = new StringBuilder();
        summaryText.Append($"{AppResources.Matching} {EntityNamePlural}: {ShownItemsCount}");
        if (!HideOpenCountInfo)
        {
            summaryText.Append($", {AppResources.OpenColon} {OpenItemsCount}");
        }

        if (HiddenByFiltersItemsCount > 0)
        {
            summaryText.Append($" ({HiddenByFiltersItemsCount} {AppResources.ItemsHiddenByFilters})");
        }

        return summaryText.ToString();
    }
}
