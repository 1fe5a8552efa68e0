/*
 * Records a local edit of an already-synced location and produces a queueable snapshot. Execute
 * loads the user and location, stamps the audit fields, and applies the model to the tracked
 * entity. It then maps a trimmed copy of the location into a LocationEdit and adds custom fields.
 * Finally it saves the change records and returns them with the edit.
 */
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
namespace LordaLin.Imms.Actions;

public sealed class EditLocationLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : LocationUpdateLocalAction<LocationEdit, EditLocationSnapshot>(hasUserSession, fileManager)
{
    private const string TypeName = nameof(EditLocationLocalAction);

    private readonly ILogger logger = Logging.GetLogger<EditLocationLocalAction>();

    public LocationUpdateModel Model { get; set; }

    public override async Task<EditLocationSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The model must exist and describe an existing location; create requests are rejected.
        if (Model == null)
            throw new InvalidOperationException(nameof(Model));
        if (Model.IsCreate)
            throw new InvalidOperationException(nameof(Model.IsCreate));

        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Load the user entity and ensure it is not null
        User user = (await LoadUserAsync(dc, ct)) ?? throw new InvalidOperationException();

        // Load the existing location entity for update
        Location location = await LoadLocationAsync(dc, ct);
        // The edit is sent against the server copy, so a location without a SyncId cannot be
        // edited.
        if (!location.SyncId.HasValue)
            throw new InvalidOperationException("location.SyncId");

        var mapper = new DataMapper();
        TrackChanges(EntityUpdateType.Update, location);
        // Unlike the asset edit, only Updated and UpdatedBy are stamped here.
        DateTime now = DateTime.Now;
        location.Updated = now;
        location.UpdatedBy = user;
        await UpdateLocationFromModel(dc, location, Model, ct);

        // Only the properties listed here are copied into a fresh, untracked Location. The DTO is
        // mapped from this copy, not from the tracked entity, so other properties are left out of
        // it. For example, Updated and UpdatedBy are set above but not copied.
        var syncEntity = new Location
        {
            Id = location.Id,
            SyncId = location.SyncId,
            SyncStatus = location.SyncStatus,
            Uuid = location.Uuid,
            Name = location.Name,
            Type = location.Type,
            Description = location.Description,
            Parent = location.Parent,
            Address = location.Address,
            Geolocation = location.Geolocation,
            Category = location.Category
        };

        var locationEdit = new LocationEdit
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = mapper.Map<Location_MDTO>(syncEntity)
        };

        // Custom fields are added to the edit before the change records are saved.
        await ProcessCustomFieldsAsync(dc, location, locationEdit, ct);
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
        return new EditLocationSnapshot
        {
            Action = locationEdit,
            Updates = UpdateRecords.Values.ToHashSet()
        };
    }
}
