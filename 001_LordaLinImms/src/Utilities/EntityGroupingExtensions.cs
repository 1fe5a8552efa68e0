namespace LordaLin.Imms.Utilities;

/// <summary>
///     Defines extensions to help with entity grouping
/// </summary>
public static class EntityGroupingExtensions
{
    /// <summary>
    ///     Gets the user-facing label for an entity grouping mode.
    /// </summary>
    /// <param name="grouping">The entity grouping mode.</param>
    /// <returns>The localized label, or <see cref="string.Empty" /> for unknown modes.</returns>
    public static string GroupingToReadableString(this EntityGrouping grouping)
    {
        // Unmapped grouping values yield an empty label instead of throwing, so a new enum member
        // shows blank text until it is added here.
        return grouping switch
        {
            EntityGrouping.My => AppResources.My,
            EntityGrouping.Initiated => AppResources.Initiated,
            EntityGrouping.Watching => AppResources.Watching,
            EntityGrouping.All => AppResources.All,
            _ => string.Empty,
        };
    }
}
