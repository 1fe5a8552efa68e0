/*
 * Loads, shows and saves the custom fields of one location on top of a shared custom-fields
 * details view model. Initialization looks up the current user and the location with its
 * contracts, derives CanUpdate from the location's active contract ids, builds Model through a
 * custom-fields action and then starts thumbnail downloads. Thumbnail requests are built only for
 * synchronized location files that have a value. Saving records an analytics event and passes the
 * edited fields to the location action manager inside a location update model.
 */
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class LocationDetailsCustomFieldsViewModel : BaseDetailsCustomFieldsViewModel
{
    private readonly ILocationActionManager locationActionManager;

    public LocationDetailsCustomFieldsViewModel(
        IDataActionExecutor dataActionExecutor,
        INetworkActionExecutor networkActionExecutor,
        ICustomFieldFileManager customFieldFileManager,
        INetworkStatusMonitor networkStatusMonitor,
        IFileManager fileManager,
        IEventBus eventBus,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IHasUserSession hasUserSession,
        ILocationActionManager locationActionManager) : base(
        dataActionExecutor,
        networkActionExecutor,
        customFieldFileManager,
        networkStatusMonitor,
        fileManager,
        eventBus,
        timeZoneOffsetProvider,
        hasUserSession)
    {
        // A missing action manager fails here in the constructor rather than later during save.
        this.locationActionManager = locationActionManager ?? throw new ArgumentNullException(nameof(locationActionManager));
    }

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var user = await dc.GetUserAsync(HasUserSession, ct);
        // With no user or no matching location, the method returns early, so Model and CanUpdate
        // are not assigned.
        if (user is null)
        {
            return;
        }

        // Contracts and each linked Contract are included because GetActiveContractIds reads them;
        // the query is read-only, so nothing is tracked.
        var location = await dc.Set<Location>()
            .Include(it => it.Contracts).ThenInclude(it => it.Contract)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);
        if (location is null)
        {
            return;
        }

        // Update permission is decided per location from its currently active contracts, not per
        // user alone.
        CanUpdate = user.CanUpdateLocation(location.GetActiveContractIds());

        var model = await new GetEntityCustomFieldsAction<LocationCustomFieldsEntity>
            {
                Entity = new LocationCustomFieldsEntity(EntityId),
                UserSyncId = HasUserSession.UserSession.UserId,
                FileManager = FileManager,
                IsDisplayInForm = false,
            }
            .Execute(dc, ct);

        Model = model;

        // Thumbnail downloads start only after a user and location were found and Model has been
        // assigned.
        DownloadCustomFieldFileThumbnails();
    }

    protected override async Task<long?> GetEntitySyncIdAsync(DataContext dc, CancellationToken ct)
    {
        // Only SyncId is projected; when no location matches, FirstOrDefaultAsync yields null.
        return await dc.Set<Location>()
            .Where(it => it.Id == EntityId)
            .Select(it => it.SyncId)
            .FirstOrDefaultAsync(ct);
    }

    protected override async Task<List<DownloadCustomFieldFileBase>> GetDownloadEntityCustomFieldThumbnailsAsync(DataContext dc, long entitySyncId, IEnumerable<long> entityCustomFieldFileIds, CancellationToken ct)
    {
        // Files must be synchronized and have a Value because each download needs the file's
        // SyncId and the Value's Digest; SyncId is read with the null-forgiving operator on that
        // assumption.
        var locationFileList = await dc.Set<LocationAttributeFile>()
            .Where(it => entityCustomFieldFileIds.Contains(it.Id) &&
                it.SyncStatus == DataSyncStatus.Synchronized &&
                it.Value != null)
            .AsNoTracking()
            .Select(it => new DownloadLocationCustomFieldFile(
                FileManager,
                entitySyncId,
                it.SyncId!.Value,
                it.Value!.Digest,
                FileManagerType.Thumbnail,
                NetworkActionType.NonInteractive))
            .ToListAsync(ct);

        // List<T> is invariant, so ConvertAll re-types each derived download as the base type the
        // override must return.
        return locationFileList.ConvertAll<DownloadCustomFieldFileBase>(it => it);
    }

    protected override async Task SaveAsync(DataContext dc, EntityCustomFieldsModel model, CancellationToken ct = default)
    {
        // Unlike initialization, saving treats a missing location as an error and throws.
        var location = await dc.Set<Location>().FirstOrDefaultAsync(it => it.Id == EntityId, ct) ?? throw new InvalidOperationException("location");
        // The analytics event is posted before the edit runs, so it is sent even if EditLocation
        // later fails.
        await EventBus.PostAnalyticsEvent(GetType(), "LocationDetailsCustomFieldsViewSave", nameof(SaveAsync), AnalyticsEventProperties.WithId(location.SyncId, "SyncId"));
        var locationUpdateModel = new LocationUpdateModel(location)
        {
            CustomFieldsModel = model,
        };

        await locationActionManager.EditLocation(dc, locationUpdateModel, ct);
    }
}
