/*
 * Collects open device tasks for the devices chosen in a bulk action, groups them by form
 * revision, and shows one revision at a time through DisplayRevisionFormAsync. DisplayForms gets a
 * data context from the executor, and DoDisplayFormsAsync works through the revision-to-tasks
 * dictionary that the static builders fill from a task query. Revisions whose records fail
 * HasFullRecordData are set aside and reported together in one message after the loop.
 */
namespace LordaLin.Imms.Utilities;

public sealed partial class BulkActionFormManager(IDataActionExecutor dataActionExecutor,
    IFormManager formManager,
    IFormActionManager formActionManager,
    IFileManager fileManager,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IEventBus eventBus,
    IPdfFormBulkManager pdfFormBulkManager,
    IMessagePresenter messagePresenter) : IBulkActionFormManager
{
    /// <summary>
    /// Each injected dependency is checked once here, so a null argument throws
    /// ArgumentNullException when the instance is built and later members use the fields without
    /// null checks.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    private readonly IFormManager formManager = formManager ?? throw new ArgumentNullException(nameof(formManager));
    private readonly IFormActionManager formActionManager = formActionManager ?? throw new ArgumentNullException(nameof(formActionManager));
    private readonly IFileManager fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    private readonly IViewModelNavigator navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
    private readonly IHasUserSession hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    private readonly IEventBus eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    private readonly IPdfFormBulkManager pdfFormBulkManager = pdfFormBulkManager ?? throw new ArgumentNullException(nameof(pdfFormBulkManager));
    private readonly IMessagePresenter messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

    public async Task DisplayForms(BaseBulkActionModel model, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(model, nameof(model));
        ct.ThrowIfCancellationRequested();

        // The work runs inside the executor's callback, which supplies the DataContext and the
        // token ct2 used for every query and form below.
        await dataActionExecutor.Run(async (dc, ct2) =>
        {
            await DoDisplayFormsAsync(dc, model, ct2);
        }, ct);
    }

    private async Task DoDisplayFormsAsync(DataContext dc, BaseBulkActionModel model, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var formRevisionTaskDictionary = await BuildFormRevisionTasksAsync(dc, model, ct);

        var missingFormRevisions = new HashSet<WorkFormRevision>();
        // Each pass takes the first remaining key and removes it, so the loop ends once every
        // revision has been visited; dictionary order decides which revision is shown first.
        while (formRevisionTaskDictionary.Any())
        {
            ct.ThrowIfCancellationRequested();
            var formRevision = formRevisionTaskDictionary.Keys.First();
            var taskModels = formRevisionTaskDictionary.GetOrDefault(formRevision);
            formRevisionTaskDictionary.Remove(formRevision);
            // Revisions failing HasFullRecordData are not shown; they are only named in the
            // message after the loop.
            if (!formRevision.HasFullRecordData())
            {
                missingFormRevisions.Add(formRevision);
                continue;
            }
            var status = await DisplayRevisionFormAsync(
                dc,
                formRevision,
                AppResources.InformationFromTheLastFormWillBeCopiedToRemainingForms,
                taskModels!,
                ct: ct
            );
            // A null status from the form flow ends the whole run at once, so later revisions are
            // not shown and the missing-revisions message is not sent.
            if (status == null)
            {
                return;
            }
        }
        if (missingFormRevisions.Any())
        {
            // Form names are joined with commas, so two missing revisions of forms named A and B
            // give "A, B".
            var missingForms = string.Join(", ", missingFormRevisions.Select(it => it.Form.Name));
            await navigator.NavigateMessage($"{AppResources.FollowingFormRevisionsAreNotDownloadedColon} {missingForms}. {AppResources.IfTheProblemRemainsPleaseSyncTheApplication}", ct: ct);
        }
    }

    private static async Task<IDictionary<WorkFormRevision, ICollection<TaskModel>>> BuildFormRevisionTasksAsync(DbContext dc, BaseBulkActionModel model, CancellationToken ct = default)
    {
        // Picks the builder by the runtime type of the model; a DeviceBulkActionModel goes to the
        // overload below.
        return model switch
        {
            DeviceBulkActionModel it => await BuildFormRevisionTasksAsync(dc, it, ct),
            _ => throw new NotImplementedException()
        };
    }

    private static async Task<IDictionary<WorkFormRevision, ICollection<TaskModel>>> BuildFormRevisionTasksAsync(DbContext dc, DeviceBulkActionModel model, CancellationToken ct = default)
    {
        var formRevisionTaskDictionary = new Dictionary<WorkFormRevision, ICollection<TaskModel>>();
        // Without a selected task template nothing can be matched, and the empty dictionary makes
        // the display loop do nothing.
        if (!model.SelectedTaskTemplateId.HasValue)
        {
            return formRevisionTaskDictionary;
        }

        var deviceTasks = await GetIncompleteDeviceTasksAsync(dc, model, ct);
        if (deviceTasks.Count == 0)
        {
            return formRevisionTaskDictionary;
        }

        // Only devices whose Id is in EntityIdsToUpdate take part, the same filter the task query
        // applies.
        var devices = model.Devices.Where(it => model.EntityIdsToUpdate.Contains(it.Id)).ToList();
        if (devices.Count == 0)
        {
            return formRevisionTaskDictionary;
        }

        // The lookup keys tasks by device and template, so each device's matching tasks come out
        // in one step, and a missing key yields an empty sequence rather than an error.
        var devicesTasksMap = deviceTasks
            .ToLookup(it => (deviceId: it.DeviceId, deviceTaskTemplateId: it.TaskTemplateId));

        foreach (var device in devices)
        {
            if (model.DeviceTaskTemplates.TryGetValue(device.Id, out var deviceTaskTemplates))
            {
                // The device's templates are searched for the selected template id; a device
                // without it contributes no tasks.
                var deviceTaskTemplate = deviceTaskTemplates.FirstOrDefault(it => it.Id == model.SelectedTaskTemplateId);
                if (deviceTaskTemplate != null)
                {
                    foreach (var task in devicesTasksMap[(deviceId: device.Id, deviceTaskTemplateId: deviceTaskTemplate.Id)])
                    {
                        if (task.FormRevision == null)
                        {
                            continue;
                        }
                        // The collection for a revision is created on first use and stored back
                        // below; TaskModel has no equality override, so the set keeps each new
                        // model as a separate entry.
                        var taskModels = formRevisionTaskDictionary.GetOrDefault(task.FormRevision) ?? new HashSet<TaskModel>();
                        taskModels.Add(new TaskModel
                        {
                            Task = task,
                            Entity = BaseBulkActionModel.EntityModel.ToEntityModel(device)
                        });
                        formRevisionTaskDictionary[task.FormRevision] = taskModels;
                    }
                }
            }
        }

        return formRevisionTaskDictionary;
    }

    private static Task<List<DeviceTask>> GetIncompleteDeviceTasksAsync(DbContext dc, BaseBulkActionModel model, CancellationToken ct = default)
    {
        // The includes load the device and the form and form-data revision chains that the
        // grouping and display read; identity resolution returns one instance per row, so tasks
        // sharing a revision or device share that object.
        return dc.Set<DeviceTask>()
                .Include(it => it.Device)
                .Include(it => it.Form.Current.Form)
                .Include(it => it.FormData.Revision.Form)
                .Where(it => model.EntityIdsToUpdate.Contains(it.Device.Id))
                .GetOpenTasks()
                .AsNoTrackingWithIdentityResolution()
                .ToListAsync(ct);
    }
}
