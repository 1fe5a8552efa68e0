/*
 * Turns a PDF-form submission into a local update for a work ticket form task. Execute first
 * checks that Model is an EntityPdfFormModel, then loads the user and the task. It rejects a
 * completed task, and also a task whose form revision is missing or has no SyncId. It builds the
 * form data and the updated entity, processes the form file, and saves the collected update
 * records. It returns a snapshot holding the submit action and those records.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using LordaLin.Imms.Diagnostics;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class SubmitWorkTicketFormTaskPdfFormLocalAction(IHasUserSession hasUserSession, IFileManager fileManager)
    : WorkTicketFormTaskUpdateLocalAction<WTFormTaskSubmitPDF, SubmitWorkTicketFormTaskPdfFormSnapshot>(hasUserSession, fileManager)
{
    /// <summary>
    /// Passed as the {TypeName} value in the start and completion log messages.
    /// </summary>
    private const string TypeName = nameof(SubmitWorkTicketFormTaskPdfFormLocalAction);

    private readonly ILogger logger = Logging.GetLogger<SubmitWorkTicketFormTaskPdfFormLocalAction>();

    public override async Task<SubmitWorkTicketFormTaskPdfFormSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Model is set outside this method. This check is what makes the cast to
        // EntityPdfFormModel in the ProcessFormFileAsync call succeed.
        if (Model is not EntityPdfFormModel)
        {
            throw new InvalidOperationException(nameof(Model));
        }

        // Used for the elapsed time logged at the end. If an exception is thrown, the completion
        // message is never written.
        var totalWatchStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);

        var user = await LoadUserAsync(dc, ct)
            ?? throw new InvalidOperationException("user");

        var workTicketFormTask = await LoadWorkTicketFormTaskAsync(dc, ct)
            ?? throw new InvalidOperationException("workTicketFormTask");

        // A completed task cannot be submitted again, so it is refused before anything is mapped
        // or written.
        if (workTicketFormTask.Status == Client.TaskStatus.Completed)
        {
            throw new InvalidOperationException("workTicketFormTask.Status.Completed");
        }

        if (workTicketFormTask.FormRevision is null)
        {
            throw new InvalidOperationException(nameof(workTicketFormTask.FormRevision));
        }

        if (!workTicketFormTask.FormRevision.SyncId.HasValue)
        {
            throw new InvalidOperationException(nameof(workTicketFormTask.FormRevision.SyncId));
        }

        // One timestamp and one mapper are shared by ProcessFormData, UpdateLocalEntity and
        // ProcessFormFileAsync.
        var now = DateTime.Now;
        var mapper = new DataMapper();

        // This same empty object goes to all three calls. The cast on the next line throws
        // InvalidCastException if ProcessFormData returns any other type.
        var entityFormData = new WorkFormPDFData { };
        var formData = (WorkFormPDFData_DTO)ProcessFormData(entityFormData, workTicketFormTask.FormRevision, workTicketFormTask, user, mapper, now);
        var entity = UpdateLocalEntity(workTicketFormTask, entityFormData, user, mapper, now);

        // Receives the mapper too, so it has to run before the mapper.Reset() call.
        await ProcessFormFileAsync(
            dc,
            (EntityPdfFormModel)Model,
            entityFormData,
            formData,
            mapper,
            ct);

        mapper.Reset();

        // Each execution gets a new Guid as its ActionId. Here the action is built after the file
        // step, because nothing in that step needs it.
        var formAction = new WTFormTaskSubmitPDF
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity,
            FormData = formData,
        };

        // Save all updates that happened locally
        await SaveUpdateRecordsAsync(dc, ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Converting UpdateRecords.Values to an immutable hash set merges duplicate values, so the
        // snapshot no longer changes with UpdateRecords.
        return new SubmitWorkTicketFormTaskPdfFormSnapshot
        {
            Action = formAction,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }
}
