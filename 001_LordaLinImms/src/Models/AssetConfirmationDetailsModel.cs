
/*
 * Holds an asset's confirmation date, color and display strings, and turns the time since
 * confirmation into a red, orange, yellow or green status text.
 */
namespace LordaLin.Imms.Models;

public sealed class AssetConfirmationDetailsModel : BaseShouldReloadModel
{
    public DateTime? Confirmed { get; set; }
    public int ConfirmArgbColor { get; set; }
    public string? ConfirmedByName { get; set; }
    public string? ConfirmedDateString { get; set; }

    public string? ConfirmationStatusText
        => GetConfirmationStatusText();

    private string GetConfirmationStatusText()
    {
        // A missing confirmation date counts as red.
        if (!Confirmed.HasValue)
            return AppResources.AssetConfirmationRedWithDescription;
        
        // Thresholds are tested from red down and the first one exceeded wins; a date in the
        // future gives a negative span and falls through to green.
        var time = DateTime.Now - Confirmed.Value;
        if (time > AppConstants.AssetConfirmation.RedDaysThreshold)
            return AppResources.AssetConfirmationRedWithDescription;
        
        if (time > AppConstants.AssetConfirmation.OrangeDaysThreshold)
            return AppResources.AssetConfirmationOrangeWithDescription;
        
        if (time > AppConstants.AssetConfirmation.YellowDaysThreshold)
            return AppResources.AssetConfirmationYellowWithDescription;
        
        return AppResources.AssetConfirmationGreenWithDescription;
    }
}
