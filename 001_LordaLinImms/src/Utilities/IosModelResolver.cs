/*
 * Converts a raw iOS hardware identifier into a readable device name through one string switch.
 * Each known identifier, or group of identifiers for variants of the same device, maps to a fixed
 * label. Anything else comes back unchanged, so callers always get something displayable without
 * checking for unknown models.
 */
namespace LordaLin.Imms.Utilities;

/// <summary>
/// Stateless and static, so it can be called from any thread without setup.
/// </summary>
public static class IosModelResolver
{
    /// <summary>Returns user-friendly iOS hardware names when known; otherwise the raw identifier.</summary>
    public static string ResolveDeviceModel(string deviceInfoModel)
    {
        // Matching is exact, ordinal and case-sensitive on the whole string: "iPhone7,2" gives
        // "iPhone 6" while "iPhone7,1" gives "iPhone 6 Plus", and the numeric order of an
        // identifier says nothing about which label it gets. No trimming happens, so "iPhone12,1 "
        // with a trailing space misses the "iPhone 11" arm and is returned as is. The three
        // architecture names "i386", "x86_64" and "arm64" all collapse to "Simulator iOS". The
        // discard arm also matches null, so a null input returns null rather than throwing. Every
        // constant appears only once, so arm order does not change any result. To add a model, add
        // an arm above the discard.
        return deviceInfoModel switch
        {
            "iPod5,1" => "iPod touch (5th generation)",
            "iPod7,1" => "iPod touch (6th generation)",
            "iPod9,1" => "iPod touch (7th generation)",
            "iPhone3,1" or "iPhone3,2" or "iPhone3,3" => "iPhone 4",
            "iPhone4,1" => "iPhone 4s",
            "iPhone5,1" or "iPhone5,2" => "iPhone 5",
            "iPhone5,3" or "iPhone5,4" => "iPhone 5c",
            "iPhone6,1" or "iPhone6,2" => "iPhone 5s",
            "iPhone7,2" => "iPhone 6",
            "iPhone7,1" => "iPhone 6 Plus",
            "iPhone8,1" => "iPhone 6s",
            "iPhone8,2" => "iPhone 6s Plus",
            "iPhone9,1" or "iPhone9,3" => "iPhone 7",
            "iPhone9,2" or "iPhone9,4" => "iPhone 7 Plus",
            "iPhone10,1" or "iPhone10,4" => "iPhone 8",
            "iPhone10,2" or "iPhone10,5" => "iPhone 8 Plus",
            "iPhone10,3" or "iPhone10,6" => "iPhone X",
            "iPhone11,2" => "iPhone XS",
            "iPhone11,4" or "iPhone11,6" => "iPhone XS Max",
            "iPhone11,8" => "iPhone XR",
            "iPhone12,1" => "iPhone 11",
            "iPhone12,3" => "iPhone 11 Pro",
            "iPhone12,5" => "iPhone 11 Pro Max",
            "iPhone13,1" => "iPhone 12 mini",
            "iPhone13,2" => "iPhone 12",
            "iPhone13,3" => "iPhone 12 Pro",
            "iPhone13,4" => "iPhone 12 Pro Max",
            "iPhone14,4" => "iPhone 13 mini",
            "iPhone14,5" => "iPhone 13",
            "iPhone14,2" => "iPhone 13 Pro",
            "iPhone14,3" => "iPhone 13 Pro Max",
            "iPhone14,7" => "iPhone 14",
            "iPhone14,8" => "iPhone 14 Plus",
            "iPhone15,2" => "iPhone 14 Pro",
            "iPhone15,3" => "iPhone 14 Pro Max",
            "iPhone15,4" => "iPhone 15",
            "iPhone15,5" => "iPhone 15 Plus",
            "iPhone16,1" => "iPhone 15 Pro",
            "iPhone16,2" => "iPhone 15 Pro Max",
            "iPhone8,4" => "iPhone SE",
            "iPhone12,8" => "iPhone SE (2nd generation)",
            "iPhone14,6" => "iPhone SE (3rd generation)",
            "iPad2,1" or "iPad2,2" or "iPad2,3" or "iPad2,4" => "iPad 2",
            "iPad3,1" or "iPad3,2" or "iPad3,3" => "iPad (3rd generation)",
            "iPad3,4" or "iPad3,5" or "iPad3,6" => "iPad (4th generation)",
            "iPad6,11" or "iPad6,12" => "iPad (5th generation)",
            "iPad7,5" or "iPad7,6" => "iPad (6th generation)",
            "iPad7,11" or "iPad7,12" => "iPad (7th generation)",
            "iPad11,6" or "iPad11,7" => "iPad (8th generation)",
            "iPad12,1" or "iPad12,2" => "iPad (9th generation)",
            "iPad13,18" or "iPad13,19" => "iPad (10th generation)",
            "iPad4,1" or "iPad4,2" or "iPad4,3" => "iPad Air",
            "iPad5,3" or "iPad5,4" => "iPad Air 2",
            "iPad11,3" or "iPad11,4" => "iPad Air (3rd generation)",
            "iPad13,1" or "iPad13,2" => "iPad Air (4th generation)",
            "iPad13,16" or "iPad13,17" => "iPad Air (5th generation)",
            "iPad2,5" or "iPad2,6" or "iPad2,7" => "iPad mini",
            "iPad4,4" or "iPad4,5" or "iPad4,6" => "iPad mini 2",
            "iPad4,7" or "iPad4,8" or "iPad4,9" => "iPad mini 3",
            "iPad5,1" or "iPad5,2" => "iPad mini 4",
            "iPad11,1" or "iPad11,2" => "iPad mini (5th generation)",
            "iPad14,1" or "iPad14,2" => "iPad mini (6th generation)",
            "iPad6,3" or "iPad6,4" => "iPad Pro (9.7-inch)",
            "iPad7,3" or "iPad7,4" => "iPad Pro (10.5-inch)",
            "iPad8,1" or "iPad8,2" or "iPad8,3" or "iPad8,4" => "iPad Pro (11-inch) (1st generation)",
            "iPad8,9" or "iPad8,10" => "iPad Pro (11-inch) (2nd generation)",
            "iPad13,4" or "iPad13,5" or "iPad13,6" or "iPad13,7" => "iPad Pro (11-inch) (3rd generation)",
            "iPad14,3" or "iPad14,4" => "iPad Pro (11-inch) (4th generation)",
            "iPad6,7" or "iPad6,8" => "iPad Pro (12.9-inch) (1st generation)",
            "iPad7,1" or "iPad7,2" => "iPad Pro (12.9-inch) (2nd generation)",
            "iPad8,5" or "iPad8,6" or "iPad8,7" or "iPad8,8" => "iPad Pro (12.9-inch) (3rd generation)",
            "iPad8,11" or "iPad8,12" => "iPad Pro (12.9-inch) (4th generation)",
            "iPad13,8" or "iPad13,9" or "iPad13,10" or "iPad13,11" => "iPad Pro (12.9-inch) (5th generation)",
            "iPad14,5" or "iPad14,6" => "iPad Pro (12.9-inch) (6th generation)",
            "AppleTV5,3" => "Apple TV",
            "AppleTV6,2" => "Apple TV 4K",
            "AudioAccessory1,1" => "HomePod",
            "AudioAccessory5,1" => "HomePod mini",
            "i386" or "x86_64" or "arm64" => "Simulator iOS",
            _ => deviceInfoModel,
        };
    }
}
