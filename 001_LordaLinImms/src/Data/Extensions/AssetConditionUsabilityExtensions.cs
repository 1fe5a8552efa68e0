/*
 * Turns an asset condition usability value into display text from the localized app resources; any
 * value other than Usable, NotUsable or NotSet throws ArgumentOutOfRangeException.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Extensions;

public static class AssetConditionUsabilityExtensions
{
    public static string ToReadableString(this AssetConditionUsability usability)
    {
        return usability switch
        {
            AssetConditionUsability.Usable => AppResources.Usable,
            AssetConditionUsability.NotUsable => AppResources.NotUsable,
            AssetConditionUsability.NotSet => AppResources.NotSet,
            _ => throw new ArgumentOutOfRangeException( nameof( usability ), usability, null )
        };
    }
}
