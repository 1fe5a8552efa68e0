/*
 * Builds presenter options for navigation. On phones options are always returned, and a null tag
 * defaults to "RightFrame" on Apple phones and "CenterFrame" on Android phones. Elsewhere it
 * returns null only for a blank tag, a blank identifier and the AsParent policy; otherwise blank
 * values become null.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Views;

public static class ViewPresenterOptionsProvider
{
    /// <summary>
    /// On an Android phone, GetOptions() gives Tag "CenterFrame" with policy Allow; a whitespace
    /// tag is kept as is there, since only null is replaced. On other devices the default Allow
    /// policy still yields an options object, with a null Tag.
    /// </summary>
    public static IViewPresenterOptions? GetOptions(string? tag = null, string? accessibilityIdentifier = null,
        DuplicateViewModelPolicy duplicateViewModelPolicy = DuplicateViewModelPolicy.Allow) =>
        AppDeviceIdiom.IsPhone
            ? new ViewPresenterOptions
            {
                AccessibilityIdentifier =
                    !string.IsNullOrWhiteSpace(accessibilityIdentifier) ? accessibilityIdentifier : null,
                Tag = tag ?? (AppDeviceIdiom.IsApplePhone
                    ? "RightFrame"
                    : AppDeviceIdiom.IsAndroidPhone
                        ? "CenterFrame"
                        : null),
                DuplicateViewModelPolicy = duplicateViewModelPolicy
            }
            : string.IsNullOrWhiteSpace(tag) &&
              string.IsNullOrWhiteSpace(accessibilityIdentifier) &&
              duplicateViewModelPolicy == DuplicateViewModelPolicy.AsParent
                ? null
                : new ViewPresenterOptions
                {
                    AccessibilityIdentifier =
                        !string.IsNullOrWhiteSpace(accessibilityIdentifier) ? accessibilityIdentifier : null,
                    Tag = !string.IsNullOrWhiteSpace(tag) ? tag : null,
                    DuplicateViewModelPolicy = duplicateViewModelPolicy
                };
}
