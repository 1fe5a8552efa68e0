using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class ImmsTaskTemplateExtensions
{
    private const string AllowUnlimitedRepeatingToken = "ALLOW_UNLIMITED_REPEATING";

    /// <summary>
    /// Determines whether a template explicitly permits an unlimited number of repeating tasks.
    /// Currently this is keyed off a token embedded in the linked SR form description.
    /// </summary>
    public static bool AllowsUnlimitedRepeating(this ImmsTaskTemplate taskTemplate)
    {
        // Only SR form templates can allow this; other template types, or a blank description,
        // always give false. The token may sit anywhere in the description and case is ignored.
        return taskTemplate is SRFormTaskTemplate srFormTaskTemplate &&
               !string.IsNullOrWhiteSpace(srFormTaskTemplate.Form?.Description) &&
               srFormTaskTemplate.Form.Description!.Contains(AllowUnlimitedRepeatingToken, StringComparison.OrdinalIgnoreCase);
    }
}
