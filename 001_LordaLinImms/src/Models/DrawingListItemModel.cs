/*
 * Builds one drawing row for a list from the drawing's query row and its drawing set's query row.
 * It captures the set's contract ids for permission checks. It also formats labels for last
 * viewed, new or recently updated, and active lock count. The "new" and "updated" labels share a
 * seven-day window measured from the current local time.
 */
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Models.QueryModels;

namespace LordaLin.Imms.Models;

public sealed partial class DrawingListItemModel : SetListItemModelBase
{
    /// <summary>
    /// This value is compared with fractional TotalDays using &lt;=, so an item exactly seven days
    /// old still counts; one 7.01 days old does not.
    /// </summary>
    private const int SevenDays = 7;
    private readonly ISet<long> contractIds;

    [Reactive]
    public partial byte[]? Thumbnail { get; set; }

    [Reactive]
    public partial int ActiveLockCount { get; set; }

    public long? SyncId { get; }
    public long RootDeviceId { get; }
    public long RootDeviceSyncId { get; }
    public byte[] Digest { get; }
    public long LocationId { get; }
    public string LocationName { get; }
    public string LocationPath { get; }
    public DateTime? Created { get; }
    public DateTime? LastUpdated { get; }
    public DateTime? LastViewed { get; set; }
    public bool IsPromotedDrawing { get; }

    public DrawingListItemModel(DrawingListQueryModel drawingListQueryModel, DrawingSetListQueryModel drawingSetListQueryModel, HashSet<long> promotedDrawingIds)
    {
        ArgumentNullException.ThrowIfNull(drawingListQueryModel);
        ArgumentNullException.ThrowIfNull(drawingSetListQueryModel);
        Id = drawingListQueryModel.Id;
        SyncId = drawingListQueryModel.SyncId;
        Name = drawingListQueryModel.Name;
        GroupingSetId = drawingSetListQueryModel.Id;
        RootDeviceId = drawingSetListQueryModel.RootDeviceId;
        RootDeviceSyncId = drawingSetListQueryModel.RootDeviceSyncId;
        Digest = drawingListQueryModel.Digest;
        LocationId = drawingListQueryModel.LocationId;
        LocationName = drawingListQueryModel.LocationName;
        LocationPath = drawingListQueryModel.LocationMaterializedPath;
        Created = drawingListQueryModel.Created;
        LastUpdated = drawingListQueryModel.LastUpdated;
        // Contract ids are copied into a set once at construction, so later changes to the query
        // model are not reflected in CanEdit.
        contractIds = drawingSetListQueryModel.Contracts.Select(contract => contract.Id).ToHashSet();
        // A null or empty promotedDrawingIds set makes the drawing non-promoted without a lookup.
        IsPromotedDrawing = promotedDrawingIds is { Count: > 0 } && promotedDrawingIds.Contains(drawingListQueryModel.Id);
    }

    public string GetLastViewedString()
    {
        if (!LastViewed.HasValue)
        {
            return AppResources.LastViewedNever;
        }

        // Only calendar dates are compared. Viewed at 23:50 yesterday and checked at 00:10 today
        // gives 1, so the label reads "Yesterday". Values 2 and 3 fall to the last arm ("2 days
        // ago"), and 4 or more show the short date.
        var daysSinceLastViewed = (DateTime.Today - LastViewed.Value.Date).Days;
        return daysSinceLastViewed switch
        {
            1 => $"{AppResources.LastViewedColon} {AppResources.Yesterday} {LastViewed?.ToShortTimeString()}",
            0 => $"{AppResources.LastViewedColon} {AppResources.Today} {LastViewed?.ToShortTimeString()}",
            int d when d > 3 => $"{AppResources.LastViewedColon} {LastViewed?.ToShortDateString()}",
            int d => $"{AppResources.LastViewedColon} {d} {AppResources.DaysAgoLowercase}",
        };
    }

    public string? GetRecentlyUpdatedString()
    {
        // New takes precedence: a drawing created within seven days shows New even if it was also
        // updated recently.
        return IsNew() ? AppResources.NewCapitalized : IsRecentlyUpdated() ? AppResources.UpdatedCapitalized : null;
    }

    public string? GetActiveLocksString()
    {
        // A count of zero or below yields null, so no lock label is shown.
        return ActiveLockCount switch
        {
            1 => AppResources.ActiveLock,
            > 1 => string.Format(AppResources.CountActiveLocks, ActiveLockCount),
            _ => null
        };
    }
    
    /// <summary>
    /// Without a user, editing is denied; otherwise the decision rests on the contract ids captured
    /// at construction.
    /// </summary>
    public bool CanEdit(User? user)
    {
        if (user is null) { return false; }
        return user.CanUpdateDrawing(contractIds);
    }

    private bool IsRecentlyUpdated()
    {
        return LastUpdated.HasValue && (DateTime.Now - LastUpdated.Value).TotalDays <= SevenDays;
    }

    private bool IsNew()
    {
        return Created.HasValue && (DateTime.Now - Created.Value).TotalDays <= SevenDays;
    }
}
