/*
 * Turns assignee names into one display string: the sole non-blank name, the first non-blank name
 * plus a count of the rest, or AppResources.NotAvailable when the list is null, empty or all
 * blank.
 */
namespace LordaLin.Imms.Actions.Utility;

internal static class ResponsiblePartyTextFormatter
{
    public static string GetResponsiblePartyText(List<string>? assigneeNames)
    {
        if (assigneeNames == null || assigneeNames.Count == 0)
        {
            return AppResources.NotAvailable;
        }

        return FormatNames(assigneeNames);
    }

    private static string FormatNames(List<string> assigneeNames)
    {
        if (assigneeNames.Count == 1)
        {
            var singleName = assigneeNames[0];
            return string.IsNullOrWhiteSpace(singleName) 
                ? AppResources.NotAvailable 
                : singleName;
        }

        var validNames = assigneeNames.Where(name => !string.IsNullOrWhiteSpace(name)).ToList();
        
        if (validNames.Count == 0)
        {
            return AppResources.NotAvailable;
        }

        if (validNames.Count == 1)
        {
            return validNames[0];
        }

        // For ["Ann", " ", "Bo", "Cy"], validNames is [Ann, Bo, Cy], giving "Ann +2 more".
        return $"{validNames[0]} +{validNames.Count - 1} more";
    }
}
