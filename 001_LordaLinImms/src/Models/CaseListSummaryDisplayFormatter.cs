/*
 * Picks the text shown as a case's summary in a list. A non-blank trimmed Summary always wins.
 * Otherwise, Problem cases join their issue types, or the category name when there are none, and
 * Configuration cases use the category name. In both of those cases the alphabetically first
 * device name is appended after " - ".
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models;

public sealed class CaseListSummaryDisplayInput
{
    public string Summary { get; init; }
    public string CategoryName { get; init; }
    public MaintenanceCategoryType? CategoryType { get; init; }
    public IReadOnlyCollection<string> IssueTypes { get; init; }
    public IReadOnlyCollection<string> DeviceNames { get; init; }
}

public static class CaseListSummaryDisplayFormatter
{
    public static string Create(CaseListSummaryDisplayInput input)
    {
        // A null input is treated as an empty one and yields an empty string.
        input = input ?? new CaseListSummaryDisplayInput();

        var summary = Normalize(input.Summary);

        if (!string.IsNullOrWhiteSpace(summary))
        {
            return summary;
        }

        return input.CategoryType switch
        {
            MaintenanceCategoryType.Problem => Compose(BuildProblemSummary(input), GetFirstDeviceName(input.DeviceNames)),
            MaintenanceCategoryType.Configuration => Compose(Normalize(input.CategoryName), GetFirstDeviceName(input.DeviceNames)),
            _ => summary ?? string.Empty
        };
    }

    private static string BuildProblemSummary(CaseListSummaryDisplayInput input)
    {
        // Trims, drops blanks, removes case-insensitive duplicates keeping the first one seen, and
        // sorts. For example, " Leak", "leak", "Noise" become "Leak, Noise".
        var issueTypes = (input.IssueTypes ?? [])
            .Select(Normalize)
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (issueTypes.Length == 0)
        {
            return Normalize(input.CategoryName);
        }

        return string.Join(", ", issueTypes);
    }

    private static string GetFirstDeviceName(IReadOnlyCollection<string> deviceNames)
    {
        // For example, "Pump B" and "pump a" give "pump a", since ordering ignores case.
        return (deviceNames ?? [])
            .Select(Normalize)
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(it => it, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }

    private static string Compose(string? leadingText, string? firstDeviceName)
    {
        if (!string.IsNullOrWhiteSpace(leadingText) && !string.IsNullOrWhiteSpace(firstDeviceName))
        {
            return $"{leadingText} - {firstDeviceName}";
        }

        if (!string.IsNullOrWhiteSpace(leadingText))
        {
            return leadingText;
        }

        // A null device name here gives an empty string.
        return firstDeviceName ?? string.Empty;
    }

    private static string Normalize(string value)
    {
        return value?.Trim();
    }
}
