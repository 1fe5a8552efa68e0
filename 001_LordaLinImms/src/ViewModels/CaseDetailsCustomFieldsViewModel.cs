/*
 * Loads and saves the custom fields shown on a case details screen. Initialization reads the
 * session user and the SR row for EntityId, sets CanUpdate from them, builds Model through
 * GetEntityCustomFieldsAction and then starts thumbnail downloads. Saving does not write fields
 * directly: it builds a full case update model, swaps in the edited custom fields and hands it to
 * the case action manager.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using System.Linq.Expressions;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// The case details custom fields view model.
/// </summary>
public sealed class CaseDetailsCustomFieldsViewModel(
    IDataActionExecutor dataActionExecutor,
    INetworkActionExecutor networkActionExecutor,
    ICustomFieldFileManager customFieldFileManager,
    INetworkStatusMonitor networkStatusMonitor,
    IFileManager fileManager,
    IEventBus eventBus,
    ITimeZoneOffsetProvider timeZoneOffsetProvider,
    IHasUserSession hasUserSession,
    IUserLocationService userLocationService,
    ICaseActionManager caseActionManager) : BaseDetailsCustomFieldsViewModel(
        dataActionExecutor,
        networkActionExecutor,
        customFieldFileManager,
        networkStatusMonitor,
        fileManager,
        eventBus,
        timeZoneOffsetProvider,
        hasUserSession)
{
    /// <summary>
    /// Kept for SaveAsync, which needs both to build and submit the case update.
    /// </summary>
    private readonly IUserLocationService userLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));
    private readonly ICaseActionManager caseActionManager = caseActionManager ?? throw new ArgumentNullException(nameof(caseActionManager));

    protected override async Task InitializeModelAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);

        // With no user, or with no matching case below, the method returns before Model is set, so
        // CanUpdate and Model keep their earlier values.
        if (user == null)
        {
            return;
        }

        // Contract and Assigned with its User are loaded with the row before CanUpdateCase
        // receives it. Identity resolution makes repeated references share one instance even
        // though the context does not track changes.
        var @case = await dc.Set<SR>()
            .Include(it => it.Contract!)
            .Include(it => it.Assigned!)
                .ThenInclude(it => it.User)
            .AsNoTrackingWithIdentityResolution()
            .FirstOrDefaultAsync(it => it.Id == EntityId, ct);

        if (@case == null)
        {
            return;
        }

        CanUpdate = user!.CanUpdateCase(@case);

        var model = await new GetEntityCustomFieldsAction<CaseCustomFieldsEntity>
        {
            Entity = new CaseCustomFieldsEntity(EntityId),
            UserSyncId = HasUserSession.UserSession.UserId,
            FileManager = FileManager,
            IsDisplayInForm = false // we have divider bars that visually break-down the fields into their own groups...
        }.Execute(dc, ct);

        Model = model;


        // download the custom fields file thumbnails...
        DownloadCustomFieldFileThumbnails();
    }

    /// <summary>
    /// Gets the sync identifier of the <see cref="BaseEntityViewModel{TEntityId, TModel}.EntityId"/>.
    /// </summary>
    protected override async Task<long?> GetEntitySyncIdAsync(DataContext dc, CancellationToken ct)
    {
        // Projects only SyncId. If no SR row has this Id, FirstOrDefault yields null rather than
        // throwing.
        return await dc.Set<SR>().Where(it => it.Id == EntityId).Select(it => it.SyncId).FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Gets the download files for the entity custom fields thumbnail types.
    /// </summary>
    protected override Task<List<DownloadCustomFieldFileBase>> GetDownloadEntityCustomFieldThumbnailsAsync(
        DataContext dc,
        long entitySyncId,
        IEnumerable<long> entityCustomFieldFileIds,
        CancellationToken ct)
    {
        // Only files that are already synchronized and carry a Value produce a download, as a
        // non-interactive thumbnail request keyed by the entity sync id, the file's sync id and
        // the value's Digest. For example, with ids {3, 7} where file 7 is not synchronized, the
        // list holds one download for file 3. Ids absent from the table are ignored.
        return dc.Set<SRAttributeFile>()
            .AsNoTracking()
            .Where(it => it.SyncStatus == DataSyncStatus.Synchronized
                && it.Value != null
                && entityCustomFieldFileIds.Contains(it.Id))
            .Select(it => new DownloadSrCustomFieldFile(FileManager!, entitySyncId, it.SyncId!.Value, it.Value!.Digest, FileManagerType.Thumbnail, NetworkActionType.NonInteractive))
            .Cast<DownloadCustomFieldFileBase>()
            .ToListAsync(ct);
    }

    /// <summary>
    /// Saves the presented <see cref="Model"/> by creating an entity update model...
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    protected override async Task SaveAsync(DataContext dc, EntityCustomFieldsModel model, CancellationToken ct = default)
    {
        // A missing case or user throws InvalidOperationException, so the save stops before any
        // update is created.
        var @case = await CaseQueries.GetCaseWithCustomFieldsAsync(dc, EntityId, ct) ?? throw new InvalidOperationException("case");

        // The analytics event is posted before the user lookup, so it is recorded even when that
        // lookup then throws.
        await EventBus.PostAnalyticsEvent(GetType(), "CaseDetailsCustomFieldsViewSave", nameof(SaveAsync), AnalyticsEventProperties.WithId(@case.SyncId));

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct) ?? throw new InvalidOperationException("user");

        // The update model is built from the stored case with the optional arguments left null.
        // Only its CustomFieldsModel is then replaced with the edited model before submission.
        var caseUpdateModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync(dc,
            FileManager!, @case, null, user, HasUserSession, userLocationService, null, null, ct);

        caseUpdateModel.CustomFieldsModel = model;

        await caseActionManager.CreateEntityUpdate(caseUpdateModel, null, null, ct);
    }
}
