/*
 * List item for a synchronized project, with a factory for the catch-all entry.
 */
namespace LordaLin.Imms.Models;

public sealed class SynchronizedProjectsListModel
{
    /// <summary>
    /// Uses Id 0 for the all-systems entry and never shows its loading banner.
    /// </summary>
    public static SynchronizedProjectsListModel CreateAllSystemsItem(bool isSelected)
    {
        return new SynchronizedProjectsListModel
        {
            Id = 0,
            Name = AppResources.MenuDefaultDeviceContainer,
            ShowDataLoadingBanner = false,
            IsSelected = isSelected,
        };
    }

    public long Id { get; set; }
    public long? SyncId { get; set; }
    public string? Name { get; set; }
    public bool ShowDataLoadingBanner { get; set; }
    public bool IsSelected { get; set; }
}
