namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Extension methods for UpdateFilterOptions providing localized string representation.
/// </summary>
public static class UpdateFilterOptionsExtensions
{ 
    /// <summary>
    /// Converts a filter option to its corresponding string representation.
    /// </summary>
    /// <param name="updateFilterOptions">The filter option to convert.</param>
    /// <returns>Localized string representation of the filter option.</returns>
    public static string FilterToReadableString(this UpdateFilterOptions updateFilterOptions)
    {
        // Any value not listed maps to an empty string instead of throwing, so an unknown option
        // shows as a blank label.
        return updateFilterOptions switch
        {
            UpdateFilterOptions.AllUpdates => AppResources.AllUpdates,
            UpdateFilterOptions.CaseUpdates => AppResources.CaseUpdatesOnly,
            UpdateFilterOptions.AllWorkTicketUpdates => AppResources.AllWorkTicketUpdates,
            UpdateFilterOptions.AllWorkTicketComments => AppResources.AllWorkTicketComments,
            _ => string.Empty
        };
    }
}
