/*
 * Turns a native-form submission into a local update for a work ticket form task. Execute first
 * checks that Model is an EntityNativeFormModel, then loads the user and the task. It rejects a
 * completed task, and also a task whose form revision is missing or has no SyncId. Next it builds
 * the form data and the updated entity, processes the native form fields, and saves the collected
 * update records. It returns a snapshot that holds the submit action and those records.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class SubmitWorkTicketFormTaskNativeFormLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : WorkTicketFormTaskUpdateLocalAction<WTFormTaskSubmitNative, SubmitWorkTicketFormTaskNativeFormSnapshot>(hasUserSession, fileManager)
{
    /// <summary>
    /// Passed as the {TypeName} value in the start and completion log messages.
    /// </summary>
    private const string TypeName = nameof(SubmitWorkTicketFormTaskNativeFormLocalAction);
    private readonly ILogger logger = Logging.GetLogger<SubmitWorkTicketFormTaskNativeFormLocalAction>();

    public override async Task<SubmitWorkTicketFormTaskNativeFormSnapshot> Execute(
        DataContext dc,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Model is set outside this method. This check is what makes the cast to
        // EntityNativeFormModel further down succeed.
        if (Model is not EntityNativeFormModel)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        // Used for the elapsed time logged at the end. If an exception is thrown, the completion
        // message is never written.
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct)
            ?? throw new InvalidOperationException("user");

        var task = await LoadWorkTicketFormTaskAsync(dc, ct)
            ?? throw new InvalidOperationException("task");

        // A completed task cannot be submitted again, so it is refused before anything is mapped
        // or written.
        if (task.Status == Client.TaskStatus.Completed)
        {
            throw new InvalidOperationException("task.Status.Completed");
        }

        if (task.FormRevision is null)
        {
            throw new InvalidOperationException(nameof(task.FormRevision));
        }

        if (!task.FormRevision.SyncId.HasValue)
        {
            throw new InvalidOperationException(nameof(task.FormRevision.SyncId));
        }

        // One timestamp is passed to both ProcessFormData and UpdateLocalEntity, so the form data
        // and the entity update get the same time.
        var now = DateTime.Now;
        // A single mapper is shared by ProcessFormData and UpdateLocalEntity. It is reset only
        // after both have used it.
        var mapper = new DataMapper();
        // This same empty object goes to ProcessFormData, UpdateLocalEntity and
        // ProcessFormFieldsAsync. The cast on the next line throws InvalidCastException if
        // ProcessFormData returns any other type.
        var entityFormData = new WorkFormNativeData { };
        var formData = (WorkFormNativeData_MDTO)ProcessFormData(entityFormData, task.FormRevision, task, user, mapper, now);
        var entity = UpdateLocalEntity(task, entityFormData, user, mapper, now);

        mapper.Reset();

        // Each execution gets a new Guid as its ActionId. The action is built before the fields
        // are processed because ProcessFormFieldsAsync receives it.
        var formAction = new WTFormTaskSubmitNative
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,

            Entity = entity,
            FormData = formData,
        };

        // Process native form fields
        await ProcessFormFieldsAsync(dc, (EntityNativeFormModel)Model, entityFormData, formAction, ct);

        // Save all updates that happened locally
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Converting UpdateRecords.Values to an immutable hash set merges duplicate values, so the
        // snapshot no longer changes with UpdateRecords.
        return new SubmitWorkTicketFormTaskNativeFormSnapshot
        {
            Action = formAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet(),
        };
    }
}
