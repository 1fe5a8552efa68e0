/*
 * Builds a new PM task update locally, without the server. Execute loads the user, the task and
 * the task's device, then applies any status reason, comments, effective time, activity and
 * resource usage changes through the base-class helpers. It wraps the resulting task and update
 * DTOs in a client PMTaskUpdate action with a fresh ActionId. It saves the tracked update records,
 * then adds any automatic case transition records. The snapshot returns the action together with
 * the union of both record sets.
 */
using PMTaskUpdate = LordaLin.Imms.Client.PMTaskUpdate;
namespace LordaLin.Imms.Actions;

public sealed class CreatePmTaskUpdateLocalAction : PmTaskUpdateLocalAction<PMTaskUpdate, CreatePmTaskUpdateSnapshot>
{
	private const string TypeName = nameof(CreatePmTaskUpdateLocalAction);

	private readonly ILogger logger = Logging.GetLogger<CreatePmTaskUpdateLocalAction>();

	public CreatePmTaskUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
		: base(hasUserSession, fileManager, userLocationService)
	{
	}

	/// <summary>
	/// The order matters: update records are saved before
	/// CreateCaseAutomaticTransitionRecordsIfNeeded runs. Union and the immutable hash set collapse
	/// records that compare equal, so one that appears in both sets is returned once.
	/// </summary>
	public override async Task<CreatePmTaskUpdateSnapshot> Execute(DataContext dc, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(dc, nameof(dc));
		// This is a raw Stopwatch timestamp; the completion log turns it into the total elapsed
		// time of Execute.
		long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		// Load entities
		User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException("user");
		PMTask task = await LoadPmTaskAsync(dc, ct) ?? throw new InvalidOperationException("task");
		// The device is found through the task's DeviceId, so the task must load first. A missing
		// user, task or device throws before any update helper runs.
		Device device = await LoadDeviceAsync(dc, task.DeviceId, ct) ?? throw new InvalidOperationException("device");

		// Define constants
		DateTime date = DateTime.Now;
		// A single mapper and one timestamp are shared by both update calls, so the task and its
		// update carry the same date. The mapper is reset once both are done.
		DataMapper mapper = new();

		// Load task status reason if provided
		TaskStatusReason? statusReason = Model.StatusReason != null
			? await dc.FindAsync<TaskStatusReason>([Model.StatusReason.Id], ct)
			: null;

		// Update task
		Data.Entities.PMTaskUpdate taskUpdateEntity = new();
		// The new, empty update entity is passed here and again to UpdateLocalEntityUpdateAsync,
		// so both calls fill the same instance.
		PMTask_DTO updatedTask = UpdateLocalEntity(task, taskUpdateEntity, null, statusReason, user, mapper, date);

		// Update task update
		PMTaskUpdate_DTO taskUpdate = await UpdateLocalEntityUpdateAsync(
			dc,
			task,
			device,
			taskUpdateEntity,
			user,
			mapper,
			date,
			statusReason,
			Model.Comments,
			Model.EffectiveTime,
			Model.ActivityUpdateModels,
			Model.ResourceUsageUpdateModels,
			ct);

		// Clear this instance
		mapper.Reset();

		// Create the task update action
		PMTaskUpdate taskUpdateAction = new()
		{
			ActionId = Guid.NewGuid().ToString(),
			SkipDependencies = true,
			Entity = updatedTask,
			EntityUpdate = taskUpdate
		};

		// Save all update records
		await SaveUpdateRecordsAsync(dc, ct);

		// Create automatic case transition records if required
		IEnumerable<EntityUpdateRecord> autoFinishRecords = await CreateCaseAutomaticTransitionRecordsIfNeeded(dc, task, ct);

		// Log
		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

		// Return the updates
		return new()
		{
			Action = taskUpdateAction,
			Updates = autoFinishRecords
				.Union(UpdateRecords.Values)
				.ToImmutableHashSet(),
		};
	}
}
