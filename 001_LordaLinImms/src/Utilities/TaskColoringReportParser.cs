/*
 * Groups task template types by the report each one names in its description, where each line of a
 * description holds semicolon-separated key=value pairs. Parse splits each description into
 * trimmed, non-empty lines, and ParseLine turns each line into a map with lower-cased keys. Every
 * line that carries a report key adds one config model under that report's value, so one template
 * can appear under several reports.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class TaskColoringReportParser
{
    private const char EntrySeparator = ';';
    private const char PairSeparator = '=';
    private const string Report = "report";

    public static Dictionary<string, IList<TaskTemplateTypeDescriptionConfigModel>> Parse(
        IEnumerable<(long TaskTemplateTypeId, string Description)> taskTemplateTypePairs)
    {
        ArgumentNullException.ThrowIfNull(taskTemplateTypePairs);

        var result = new Dictionary<string, IList<TaskTemplateTypeDescriptionConfigModel>>();

        foreach (var pair in taskTemplateTypePairs)
        {
            var lines = pair.Description.ReplaceLineEndings()
                .Split(Environment.NewLine, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                var configForDescPair = ParseLine(line);
                if (configForDescPair.TryGetValue(Report, out var reportValue))
                {
                    // For example, the line report="Torque"; Color=red yields {report: Torque,
                    // color: red} and adds a model for this template under "Torque"; lines without
                    // a report key are dropped.
                    result.GetOrAdd(reportValue, [])
                        .Add(new TaskTemplateTypeDescriptionConfigModel(pair.TaskTemplateTypeId, configForDescPair));
                }
            }
        }

        return result;
    }

    private static Dictionary<string, string> ParseLine(string line)
    {
        var result = new Dictionary<string, string>();

        if (string.IsNullOrWhiteSpace(line))
        {
            return result;
        }

        var keyValueTokens =
            line.Split(EntrySeparator, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(it => it.Split(PairSeparator, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));

        foreach (var kvpair in keyValueTokens)
        {
            // Pairs such as "a=b=c" or "a=" split into three or one tokens and are skipped; when a
            // key repeats on a line, TryAdd keeps the first value.
            if (kvpair.Length == 2 &&
                !string.IsNullOrWhiteSpace(kvpair[0]) &&
                !string.IsNullOrWhiteSpace(kvpair[1]))
            {
                result.TryAdd(kvpair[0].ToLowerInvariant(), kvpair[1].Trim(Quotes));
            }
        }

        return result;
    }

    private static readonly char[] Quotes = ['"', '\''];
}
