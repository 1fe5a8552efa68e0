/*
 * Creates a new case from the form model held in Model, using the given data context, and returns
 * a snapshot with the create action and the collected update records. Execute drives the whole
 * flow. It validates the model, loads the user and builds the case entity, then adds devices,
 * symptoms, assignees, notified persons, form tasks and a first update. It maps the result into an
 * SR_MDTO and saves. Each new entity passes through TrackChanges, which returns the instance to
 * keep; the base class's UpdateRecords gathers what is recorded. Model and CaseUuid must be set
 * before Execute, because every helper reads Model directly.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.Diagnostics;

using ClientEntityUpdateType = LordaLin.Imms.Client.EntityUpdateType;
using ClientEntityUpdateRecord = LordaLin.Imms.Actions.Queue.EntityUpdateRecord;
using Common = LordaLin.Imms.Utilities.IFileManager;
using EntityUpdateRecord = LordaLin.Imms.Actions.Queue.EntityUpdateRecord;
using EntityUpdateType = LordaLin.Imms.Actions.Queue.EntityUpdateType;
using SRUpdate = LordaLin.Imms.Data.Entities.SRUpdate;

// ReSharper disable ConditionIsAlwaysTrueOrFalse

namespace LordaLin.Imms.Actions;

/// <summary>
///     Action to create a case!
/// </summary>
public sealed class CreateCaseLocalAction : CaseUpdateLocalAction<SRCreate, CreateCaseSnapshot>
{
    /// <summary>
    /// Used only as the type name in the log messages at start and end.
    /// </summary>
    private const string TypeName = nameof(CreateCaseLocalAction);

    /// <summary>
    /// One logger per action instance, taken from the shared logging helper.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<CreateCaseLocalAction>();

    public CreateCaseLocalAction(IHasUserSession hasUserSession, Common fileManager) : base(hasUserSession,
        fileManager)
    {
        
    }

    /// <summary>
    /// Form input read by every helper below; Execute throws if it is null or fails
    /// IsValidForCreation.
    /// </summary>
    public CaseUpdateModel? Model { get; set; }

    /// <summary>
    /// Copied as-is into the new case's Uuid, so a null here gives a case with a null Uuid.
    /// </summary>
    public string? CaseUuid { get; set; }
    
    /// <summary>
    /// The steps run in a fixed order. The case must exist before its children are attached, and
    /// the children must exist before their DTOs are built. UpdateRecords must be saved before the
    /// final SaveChangesAsync.
    /// </summary>
    public override async Task<CreateCaseSnapshot> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // Both a missing model and one that fails creation checks give the same exception with no
        // message.
        if (Model == null || !Model.IsValidForCreation()) throw new InvalidOperationException();

        // Raw timestamp used only to compute the elapsed time in the completion log.
        long totalWatchStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("Executing {TypeName} ...", TypeName);

        // grab user! important.
        User user = await LoadUserAsync(dc, ct) ?? throw new InvalidOperationException();
        
        // clean up!
        await ClearOrphanedLastUpdateReferencesAsync(dc, ct);

        // One local timestamp is shared by the case, its first update and its form tasks, so their
        // Created and Updated values match exactly.
        DateTime date = DateTime.Now;

        SR @case = await CreateCaseAsync(dc, user, date, ct);

        // The machine is needed here only to find the form task set template in
        // AddCaseFormTasksAsync.
        SRStateMachine machine = await CaseAction.GetCaseMachineAsync(dc, @case, ct);

        DataMapper mapper = new();

        // The case is mapped before its collections are filled. The child collections on the DTO
        // are therefore assigned explicitly below, from the entities built afterwards.
        SR_MDTO entity = mapper.Map<SR_MDTO>(@case);

        if (@case.DrawingPin != null)
        {
            // The drawing pin is mapped in its own pass after a reset, and only when the form gave
            // one.
            mapper.Reset();
            entity.DrawingPin = mapper.Map<DrawingPin_DTO>(@case.DrawingPin);
        }
        
        await AddCaseDevicesAsync(dc, @case, ct);
        
        await AddCaseSymptomsAsync(dc, @case, ct);

        await AddCaseAssignedUsersAsync(dc, @case, ct);

        await AddCaseNotifiedPersonsAsync(dc, @case, ct);

        await AddCaseFormTasksAsync(dc, @case, machine, user, date, ct);

        // The first update carries the state update whose transition starts the state machine; it
        // is wired back onto the case just before saving.
        SRUpdate caseUpdate = await CreateCaseUpdateAsync(dc, @case, user, date, ct);

        // Each device issue becomes a full DTO, but its nested case reference holds only the case
        // Uuid. Its symptoms are built the same way through the helpers below.
        entity.Devices = @case.Devices.Select(it => CreateDeviceIssueCreateDto(it, @case, mapper)).ToArray();
        entity.InitialDeviceIssues = @case.InitialDeviceIssues
            .Select(it => CreateInitialDeviceIssueCreateDto(it, @case, mapper)).ToArray();

        // The mapper is reset before each separate top-level mapping here, as in the static
        // helpers.
        mapper.Reset();

        // On the device path AddCaseSymptomsAsync returns early, so these initial symptoms are
        // whatever the case already held.
        entity.InitialSymptoms = @case.InitialSymptoms.Map<SRInitialSymptom_DTO>(mapper).ToArray();

        mapper.Reset();
        
        entity.Assigned = @case.Assigned.Map<SRAssignee_DTO>(mapper).ToArray();

        mapper.Reset();
        
        // Subscribers are mapped through their Person and cut down to reference-only DTOs, so the
        // action carries person identities rather than full person data.
        entity.PersonNotificationSubscribers = @case.PersonNotificationSubscribers.Select(it => it.Person).Map<Person_DTO>(mapper).Select(it => it.ToRefOnly()).ToArray();

        mapper.Reset();
        
        entity.FormTasks = @case.FormTasks.Map<SRFormTask_DTO>(mapper).ToArray();

        // A fresh ActionId is generated per execution, so running the same action twice yields two
        // distinct create actions.
        SRCreate caseCreate = new()
        {
            ActionId = Guid.NewGuid().ToString(),
            SkipDependencies = true,
            Entity = entity
        };

        // The files picked on the form go with the case's first update, as an update's files do.
        if (Model.Files.Count > 0)
        {
            // The update DTO carries only the first update's Uuid; AddUpdateFilesAsync then
            // attaches the files to it.
            caseCreate.EntityUpdate = new SRUpdate_MDTO { Uuid = caseUpdate.Uuid };
            await AddUpdateFilesAsync(dc, mapper, caseUpdate, caseCreate.EntityUpdate, Model.Files, ct);
        }

        await ProcessCustomFieldsAsync(dc, @case, caseCreate, ct);

        // Pending update records are saved first. The case's last-update links below are then set
        // and written by the final SaveChangesAsync.
        await SaveUpdateRecordsAsync(dc, ct);

        // Both links point at the update built in CreateCaseUpdateAsync, so a new case starts with
        // its creation update as both last update and last state update.
        @case.LastUpdate = caseUpdate;

        @case.LastStateUpdate = caseUpdate.StateUpdate;
        
        await dc.SaveChangesAsync(ct);

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName,
            StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));

        // Updates is built from UpdateRecords values, so the snapshot holds every change recorded
        // during this execution.
        return new CreateCaseSnapshot
        {
            Action = caseCreate,
            Updates = UpdateRecords.Values.ToImmutableHashSet()
        };
    }

    #region Async Methods

    /// <summary>
    /// Builds a device issue DTO whose case reference is Uuid-only. Each of its symptoms is built
    /// with the same mapper, which every helper resets before its own mapping.
    /// </summary>
    private static DeviceIssue_DTO CreateDeviceIssueCreateDto(DeviceIssue deviceIssue, SR @case, IMapper mapper)
    {
        mapper.Reset();
        
        DeviceIssue_DTO deviceIssueDto = mapper.Map<DeviceIssue_DTO>(deviceIssue);
        
        deviceIssueDto.Sr = CreateCaseReference(@case);

        deviceIssueDto.Symptoms = deviceIssue.Symptoms.Select(it => CreateDeviceIssueSymptomCreateDto(it, deviceIssue, @case, mapper)).ToArray();

        return deviceIssueDto;
    }
     
    /// <summary>
    /// The symptom DTO points back to its device issue and its case through Uuid-only references
    /// instead of full mapped objects.
    /// </summary>
    private static SRSymptom_DTO CreateDeviceIssueSymptomCreateDto(SRSymptom symptom, DeviceIssue deviceIssue, SR @case, IMapper mapper)
    {
        mapper.Reset();
        
        SRSymptom_DTO symptomDto = mapper.Map<SRSymptom_DTO>(symptom);
        
        symptomDto.DeviceIssue = CreateDeviceIssueReference(deviceIssue);
        
        symptomDto.Sr = CreateCaseReference(@case);
        
        return symptomDto;
    }
    
    /// <summary>
    /// Mirrors CreateDeviceIssueCreateDto for initial issues. It also links the initial issue to
    /// its live device issue by Uuid.
    /// </summary>
    private static InitialDeviceIssue_DTO CreateInitialDeviceIssueCreateDto(InitialDeviceIssue initialDeviceIssue, SR @case, IMapper mapper)
    {
        mapper.Reset();
        
        InitialDeviceIssue_DTO deviceIssueDto = mapper.Map<InitialDeviceIssue_DTO>(initialDeviceIssue);
        
        deviceIssueDto.DeviceIssue = CreateDeviceIssueReference(initialDeviceIssue.DeviceIssue);
        
        deviceIssueDto.Sr = CreateCaseReference(@case);

        deviceIssueDto.Symptoms = initialDeviceIssue.Symptoms.Select(it => CreateInitialDeviceIssueSymptomCreateDto(it, initialDeviceIssue, @case, mapper)).ToArray();

        return deviceIssueDto;
    }

    /// <summary>
    /// The symptom DTO points back to its initial device issue and its case through Uuid-only
    /// references.
    /// </summary>
    private static SRInitialSymptom_DTO CreateInitialDeviceIssueSymptomCreateDto(SRInitialSymptom symptom, InitialDeviceIssue initialDeviceIssue, SR @case, IMapper mapper)
    {
        mapper.Reset();
        
        SRInitialSymptom_DTO symptomDto = mapper.Map<SRInitialSymptom_DTO>(symptom);
        
        symptomDto.InitialDeviceIssue = CreateInitialDeviceIssueReference(initialDeviceIssue);
        
        symptomDto.Sr = CreateCaseReference(@case);
        
        return symptomDto;
    }

    /// <summary>
    /// Reference DTOs carry nothing but the Uuid, so nested links never repeat full object data.
    /// </summary>
    private static DeviceIssue_DTO CreateDeviceIssueReference(DeviceIssue deviceIssue)
    {
        return new DeviceIssue_DTO { Uuid = deviceIssue.Uuid };
    }

    private static InitialDeviceIssue_DTO CreateInitialDeviceIssueReference(InitialDeviceIssue initialDeviceIssue)
    {
        return new InitialDeviceIssue_DTO { Uuid = initialDeviceIssue.Uuid };
    }

    private static SR_DTO CreateCaseReference(SR @case)
    {
        return new SR_DTO { Uuid = @case.Uuid };
    }

    #endregion

    #region Case

    /// <summary>
    /// Each lookup uses FindAsync by id, which gives null when no row matches. A stale id therefore
    /// leaves that reference empty instead of failing here. Optional references are looked up only
    /// when the model has them.
    /// </summary>
    private async Task<SR> CreateCaseAsync(DbContext dc, User user, DateTime date, CancellationToken ct)
    {
        SR @case = new()
        {
            Uuid = CaseUuid,
            Name = Model!.Name,
            Created = date,
            CreatedBy = user,
            Updated = date,
            UpdatedBy = user,
            LastModified = date,

            Contract = await dc.FindAsync<Contract>([Model!.Contract.Id], ct),
            Category = await dc.FindAsync<SRCategory>([Model!.Category.Id], ct),
            Priority = await dc.FindAsync<Priority>([Model!.Priority.Id], ct),
            State = await dc.FindAsync<SRState>([Model!.State.Id], ct),
            Location = Model!.Location != null ? await dc.FindAsync<Location>([Model!.Location.Id], ct) : null,
            ReportedOn = Model!.ReportedDateInTimeZone,
            DueDate = Model!.DueDateInTimeZone,
            JobNumber = Model!.JobNumber != null ? await dc.FindAsync<JobNumber>([Model!.JobNumber.Id], ct) : null,
            ExternalNumber = !string.IsNullOrWhiteSpace(Model!.ExternalNumber) ? Model.ExternalNumber.Trim() : null,
            Description = Model!.CaseDescription,
            CreatedFromTask = Model!.RelatedTaskId.HasValue ? await dc.FindAsync<ImmsTask>([Model!.RelatedTaskId], ct) : null,
            CreatedFromField = Model!.RelatedFormFieldId.HasValue
                ? await dc.FindAsync<WorkFormAttributeDefinition>([Model!.RelatedFormFieldId], ct)
                : null,
            Budget = Model!.Budget != null ? await dc.FindAsync<ServiceBudget>([Model!.Budget.Id], ct) : null,
            InitialEstimatedCost = Model!.EstimatedCostAmount == null
                ? null
                : new Price { Amount = Model!.EstimatedCostAmount, Currency = Model!.EstimatedCostCurrency },
            EstimatedCost = Model!.EstimatedCostAmount == null
                ? null
                : new Price { Amount = Model!.EstimatedCostAmount, Currency = Model!.EstimatedCostCurrency },
            DrawingPin = Model.DrawingPinModel != null
                ? new DrawingPin
                {
                    X = Model.DrawingPinModel.X,
                    Y = Model.DrawingPinModel.Y,
                    Drawing = await dc.FindAsync<Drawing>([Model.DrawingPinModel.DrawingId], ct)
                }
                : null,
            Cause = Model.Cause != null && Model.IsProblemCategoryWithNoVisibleDevices ? await dc.FindAsync<ProblemCause>([Model.Cause?.Id], ct) : null,
            Resolution = Model.Resolution != null && Model.IsProblemCategoryWithNoVisibleDevices
                ? await dc.FindAsync<Resolution>([Model.Resolution?.Id], ct)
                : null
        };

        // The returned instance is the one kept, so later steps attach children to the tracked
        // case.
        return TrackChanges(EntityUpdateType.Add, @case);
    }

    #endregion

    #region Devices

    /// <summary>
    /// Works in two passes over the same active device models. The first builds the live device
    /// issues with their symptoms. The second builds matching initial device issues, a second copy
    /// of the starting data, and links each one to its live issue.
    /// </summary>
    private async Task AddCaseDevicesAsync(DbContext dc, SR @case, CancellationToken ct)
    {
        // Disabled device entries are dropped here, and AddCaseSymptomsAsync relies on this same
        // test to decide which path applies.
        List<BaseUpdateModel.DeviceModel> activeDeviceModels = Model!.DeviceModels.Items.Where(deviceModel => !deviceModel.Disabled).ToList();

        List<DeviceIssue> deviceIssues = [];

        foreach (BaseUpdateModel.DeviceModel deviceModel in activeDeviceModels)
        {
            // Cause, Resolution and ResolveBefore are set per device only when that device model
            // has them. Location is copied from the case.
            DeviceIssue deviceIssue = new()
            {
                Uuid = Guid.NewGuid().ToString(),
                Sr = @case,
                Device = await dc.FindAsync<Device>([deviceModel.Id], ct),
                TimeOccurred = DoGenerateTimeOccurredForIssue(@case, deviceModel, Model!),
                ResolveBefore = deviceModel.ResolveBefore != null ? await dc.FindAsync<DeviceState>([deviceModel.ResolveBefore.Id], ct) : null,
                Cause = deviceModel.Cause != null ? await dc.FindAsync<ProblemCause>([deviceModel.Cause.Id], ct) : null,
                Resolution = deviceModel.Resolution != null ? await dc.FindAsync<Resolution>([deviceModel.Resolution.Id], ct) : null,
                Location = @case.Location
            };

            List<SRSymptom> deviceSymptoms = [];

            // Each selected symptom becomes a new tracked SRSymptom bound to both the case and
            // this device issue, with its own new Uuid.
            foreach (Symptom symptom in deviceModel.Symptoms)
                deviceSymptoms.Add(TrackChanges(EntityUpdateType.Add,
                    new SRSymptom
                    {
                        Uuid = Guid.NewGuid().ToString(), Sr = @case, DeviceIssue = deviceIssue,
                        Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct)
                    }));

            deviceIssue.Symptoms = deviceSymptoms.ToObservableHashSet();

            deviceIssues.Add(TrackChanges(EntityUpdateType.Add, deviceIssue));
        }

        // Add devices
        @case.Devices = deviceIssues.ToObservableHashSet();

        List<InitialDeviceIssue> initialDeviceIssues = [];

        foreach (BaseUpdateModel.DeviceModel deviceModel in activeDeviceModels)
        {
            // The same lookups as the first pass are repeated, so each initial issue holds its own
            // copy of the starting values.
            InitialDeviceIssue initialDeviceIssue = new()
            {
                Uuid = Guid.NewGuid().ToString(),
                Sr = @case,
                Device = await dc.FindAsync<Device>([deviceModel.Id], ct),
                TimeOccurred = DoGenerateTimeOccurredForIssue(@case, deviceModel, Model!),
                ResolveBefore = deviceModel.ResolveBefore != null ? await dc.FindAsync<DeviceState>([deviceModel.ResolveBefore.Id], ct) : null,
                Cause = deviceModel.Cause != null ? await dc.FindAsync<ProblemCause>([deviceModel.Cause.Id], ct) : null,
                Resolution = deviceModel.Resolution != null ? await dc.FindAsync<Resolution>([deviceModel.Resolution.Id], ct) : null,
                Location = @case.Location,
                DeviceIssue = @case.Devices.Single(deviceIssue => deviceIssue.Device!.Id == deviceModel.Id)
            };

            List<SRInitialSymptom> initialSymptoms = [];

            // Get symptoms, as objects.
            foreach (Symptom symptom in deviceModel.Symptoms)
                initialSymptoms.Add(TrackChanges(EntityUpdateType.Add,
                    new SRInitialSymptom
                    {
                        Uuid = Guid.NewGuid().ToString(), Sr = @case, InitialDeviceIssue = initialDeviceIssue,
                        Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct)
                    }));

            initialDeviceIssue.Symptoms = initialSymptoms.ToObservableHashSet();

            initialDeviceIssues.Add(TrackChanges(EntityUpdateType.Add, initialDeviceIssue));
        }

        // Add initial devices
        @case.InitialDeviceIssues = initialDeviceIssues.ToObservableHashSet();
    }

    /// <summary>
    /// For each symptom it adds two case-level entities, a live SRSymptom and an SRInitialSymptom.
    /// Each has its own Uuid and no device issue.
    /// </summary>
    private async Task AddCaseSymptomsAsync(DbContext dc, SR @case, CancellationToken ct)
    {        
        // Disabled device models are not counted. Case-level symptoms are added only when the
        // model has no active device entries, as AddCaseDevicesAsync keeps only the active ones.
        if (Model!.DeviceModels.Items.Any(deviceModel => !deviceModel.Disabled))
            return;
    
        List<SRSymptom> symptoms = [];
            
        List<SRInitialSymptom> initialSymptoms = [];

        // Get symptoms, as objects.
        foreach (Symptom symptom in Model!.Symptoms.Items)
        {
            symptoms.Add(TrackChanges(EntityUpdateType.Add,
                new SRSymptom
                {
                    Uuid = Guid.NewGuid().ToString(), Sr = @case, Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct)
                }));

            initialSymptoms.Add(TrackChanges(EntityUpdateType.Add,
                new SRInitialSymptom
                {
                    Uuid = Guid.NewGuid().ToString(), Sr = @case, Symptom = await dc.FindAsync<Symptom>([symptom.Id], ct)
                }));
        }

        // Add symptoms
        @case.Symptoms = symptoms.ToObservableHashSet();

        @case.InitialSymptoms = initialSymptoms.ToObservableHashSet();
    }

    #endregion

    #region FormTasks

    /// <summary>
    /// Only required task links with a task template count. For example, a template with one
    /// required and one optional link yields one form task.
    /// </summary>
    private async Task AddCaseFormTasksAsync(DbContext dc, SR @case, SRStateMachine machine, User user, DateTime date,
        CancellationToken ct)
    {
        SRFormTaskSetTemplate? template =
            await CaseAction.GetFormTaskSetTemplateAsync(dc, @case, machine, DataEntityExtensions.ChangeTrackingType.Tracking, ct);

        // With no template, or no qualifying links, the case gets an empty set rather than null,
        // so the mapping in Execute always has a collection.
        if (template == null)
        {
            @case.FormTasks = Array.Empty<SRFormTask>().ToObservableHashSet();
            return;
        }
        
        TaskSetEntityStateTaskTemplateLink[] templateLinks = template.EntityStates
            .SelectMany(stateLink => stateLink.TaskTemplates)
            .Where(templateLink => !templateLink.Optional && templateLink.TaskTemplate != null).ToArray();
        
        if (!templateLinks.Any())
        {
            @case.FormTasks = Array.Empty<SRFormTask>().ToObservableHashSet();
            return;
        }
        
        // A single task set is created and shared by every form task made below.
        SRFormTaskSet taskSet = TrackChanges(EntityUpdateType.Add, new SRFormTaskSet { TaskSetTemplate = template });

        List<SRFormTask> formTasks = [];

        // Links come from every entity state in the template with no de-duplication. A task
        // template linked from two states therefore yields two form tasks.
        foreach (TaskSetEntityStateTaskTemplateLink templateLink in templateLinks)
        {
            // Each template is reloaded with its Form included; a missing template throws and
            // stops the whole creation.
            SRFormTaskTemplate taskTemplate =
                await dc.Set<SRFormTaskTemplate>().Include(it => it.Form)
                    .FirstOrDefaultAsync(it => it.Id == templateLink.TaskTemplate!.Id, ct) ??
                throw new InvalidOperationException(nameof(taskTemplate));

            // New tasks start Open and copy name, color, order and form from their template.
            formTasks.Add(TrackChanges(EntityUpdateType.Add, new SRFormTask
            {
                Uuid = Guid.NewGuid().ToString(),
                Status = TaskStatus.Open,
                Name = taskTemplate.Name,
                Color = taskTemplate.Color,
                OrderNum = taskTemplate.OrderNum,
                Form = taskTemplate.Form,
                Created = date,
                CreatedBy = user,
                TaskTemplate = taskTemplate,
                TaskSet = taskSet,
                Sr = @case
            }));
        }

        @case.FormTasks = formTasks.ToObservableHashSet();
    }

    #endregion

    /// <summary>
    ///     Adds assigned users to case
    /// </summary>
    private async Task AddCaseAssignedUsersAsync(DbContext dc, SR @case, CancellationToken ct)
    {
        List<SRAssignee> assignees = [];

        // Duplicate users in the model collapse by Id, so listing the same user twice gives one
        // assignee.
        foreach (User user in Model!.AssignedUsers.Items.DistinctBy(it => it.Id))
            assignees.Add(TrackChanges(EntityUpdateType.Add, new SRAssignee
            {
                Sr = @case, User = await dc.FindAsync<User>([user.Id], ct)
            }));

        // Add assignees
        @case.Assigned = assignees.ToObservableHashSet(ReferenceEqualityComparer<SRAssignee>.Default);
    }

    private async Task AddCaseNotifiedPersonsAsync(DbContext dc, SR @case, CancellationToken ct)
    {        
        List<SRSubscriptionMobile> subscribers = [];

        // As with assignees, duplicate persons are removed by Id before subscriptions are created.
        foreach (Person person in Model!.NotifiedPersons.Items.DistinctBy(it => it.Id))
            subscribers.Add(TrackChanges(EntityUpdateType.Add, new SRSubscriptionMobile
            {
                Sr = @case, Person = await dc.FindAsync<Person>([person.Id], ct)
            }));

        // Add person notification subscribers
        @case.PersonNotificationSubscribers = subscribers.ToObservableHashSet(ReferenceEqualityComparer<SRSubscriptionMobile>.Default);
    }

    /// <summary>
    /// Builds the first update of the case together with its state update. The state update records
    /// the case's current state and the machine's initial transition.
    /// </summary>
    private async Task<SRUpdate> CreateCaseUpdateAsync(DbContext dc, SR @case, User user, DateTime date,
        CancellationToken ct)
    {
        SRUpdate update = new()
        {
            Uuid = Guid.NewGuid().ToString(),
            EffectiveTime = date,
            Created = date,
            CreatedBy = user,
            LastModified = date,
            Sr = @case
        };
        
        SRStateUpdateRecord stateUpdate = new()
        {
            Sr = @case,
            State = @case.State,
            Transition = await GetInitialTransitionAsync(dc, @case.Contract.Id, @case.Category.Id, ct)
        };
        
        // The state update is tracked before the update that owns it.
        update.StateUpdate = TrackChanges(EntityUpdateType.Add, stateUpdate);

        SRUpdate trackedUpdate = TrackChanges(EntityUpdateType.Add, update);

        // The back link is set on the tracked instances returned by TrackChanges, so both sides of
        // the pair refer to the kept objects.
        trackedUpdate.StateUpdate.Update = trackedUpdate;

        return trackedUpdate;
    }
    
    /// <summary>
    /// Finds the machine linked to the case's contract and category, then the transition with no
    /// source whose target is that machine's default initial state. Either lookup failing throws,
    /// which aborts creation.
    /// </summary>
    private static async Task<SRMachineTransition> GetInitialTransitionAsync(DbContext dc, long contractId, long categoryId, CancellationToken ct)
    {
        SRStateMachine machine = await dc.Set<SRStateMachineLink>().Include(it => it.Machine)
                                     .ThenInclude(it => it.DefaultInitialState)
                                     .Where(it => it.ContractId == contractId && it.CategoryId == categoryId)
                                     .Select(it => it.Machine)
                                     .FirstOrDefaultAsync(ct) ??
                                 throw new InvalidOperationException(nameof(machine));

        // A null Source marks an entry transition; only one matching the default initial state is
        // accepted.
        SRMachineTransition transition = await dc.Set<SRMachineTransition>().Include(it => it.Target)
                .FirstOrDefaultAsync(it => it.Machine == machine && it.Source == null && it.Target == machine.DefaultInitialState, ct)
            ?? throw new InvalidOperationException("state");

        return transition;
    }
}
