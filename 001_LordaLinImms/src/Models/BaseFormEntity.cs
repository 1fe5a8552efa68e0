/*
 * Answers questions about a form attached to a work item, such as its name, title, saved page,
 * case-creation rights and related cases, and builds the key/value data used to prefill native and
 * PDF forms. Subclasses supply the entity lookups through the abstract Get...Async members. The
 * shared methods here combine those lookups with direct EF Core queries. Several methods cache
 * Contract, User and FormRevision in fields through ??= on first use, and the values stay until
 * InvalidateCache clears them. PDF prefill runs in a fixed order: date, user and contract tokens
 * first, then device and case tokens, with their locations and asset, only when the session user
 * resolves.
 */
using System.Text.RegularExpressions;

using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Models;

using EntityState = Microsoft.EntityFrameworkCore.EntityState;

public abstract partial class BaseFormEntity : IBaseFormEntity
{
    /// <summary>
    /// Backing field for Logger, created on first access rather than in the constructor.
    /// </summary>
    private ILogger? logger;
    protected readonly IDataActionExecutor DataActionExecutor;
    protected readonly IHasUserSession HasUserSession;
    protected readonly IFileManager FileManager;
    /// <summary>
    /// Per-instance caches filled lazily through ??= by the methods below, and cleared together by
    /// InvalidateCache. Once set, later calls reuse them without querying, so they reflect whatever
    /// was loaded first.
    /// </summary>
    protected Contract? Contract;
    protected User? User;
    protected WorkFormRevision? FormRevision;
    /// <summary>
    /// Read by HasRelatedCasesAsync as a shortcut before querying. When it is null the query runs
    /// on every call.
    /// </summary>
    protected List<TaskCaseListModel>? RelatedCases;

    /// <summary>
    /// Prefix for case-related token keys. CustomFieldKey turns it into keys like "_Case_CF_Name_",
    /// and SetupLocationValues into "_Case_LocationCity_".
    /// </summary>
    private const string CaseCustomFieldPrefix = "_Case";
    private const string ExtractDeviceCustomFieldTag = "EXTRACT_CF";
    private const string ExtractCaseCustomFieldTag = "EXTRACT_CASE_CF";
    /// <summary>
    /// Formats for the current-date and case-date tokens. Each is applied with the invariant
    /// culture, so month names and AM/PM markers don't depend on the machine locale.
    /// </summary>
    private const string DateFormat = "MM/dd/yyyy";
    private const string DateUtcFormat = "yyyy-MM-dd";
    private const string DateTimeFormat = "MM/dd/yyyy h:mm tt";
    private const string DateTimeUtcFormat = "yyyy-MM-dd h:mm tt";
    private const string DateTime24Format = "MM/dd/yyyy HH:mm:ss";
    private const string DateTime24UtcFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Entity-specific lookups that each subclass implements. The base class only composes them,
    /// and any of them may return null when the form has no such related entity.
    /// </summary>
    public abstract Task<WorkFormRevision?> GetFormRevisionAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<Data.Entities.Task?> GetTaskAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<Device?> GetDeviceAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<SR?> GetCaseAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<string?> GetParentEntityNameAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<DateTime?> GetFormSavedDateAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<User?> GetFormSavedByAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<DateTime?> GetFormCompletedDateAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<bool> ShouldShowResultAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<FormResult> GetFormResultAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<string?> GetFormCommentsAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<bool> CanUpdateFormAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<bool> CanResetFormAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<bool> CanUnableToPerformFormAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<bool> CanExecuteFormActionAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<string?> GetResetConfirmationMessageAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<Data.Entities.Task?> GetLastCompletedTaskAsync(DbContext dc, CancellationToken ct = default);
    public abstract Task<IBaseFormEntity?> GetPreviousEntityAsync(DbContext dc, CancellationToken ct = default);
    /// <summary>
    /// Lookups needed only internally, by case-creation checks, user resolution and prefill.
    /// </summary>
    protected abstract Task<WT?> GetWorkTicketAsync(DbContext dc, CancellationToken ct = default);
    protected abstract Task<Contract?> GetContractAsync(DbContext dc, CancellationToken ct = default);

    /// <summary>
    /// Each dependency is required, and a null argument throws ArgumentNullException at
    /// construction rather than on first use.
    /// </summary>
    protected BaseFormEntity(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IFileManager fileManager)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    /// <summary>
    /// The logger is named after the runtime subclass type, not BaseFormEntity, so log lines
    /// identify the concrete form kind.
    /// </summary>
    protected ILogger Logger => LazyInitializer.EnsureInitialized(ref logger, () => Diagnostics.Logging.GetLogger(GetType()))!;

    public long EntityId { get; protected set; }

    /// <summary>
    /// Returns the form's name, or the localized not-available text when no revision or form
    /// resolves. Slashes become underscores, so "Inspect/Test" yields "Inspect_Test", which keeps
    /// the result usable as a single path segment.
    /// </summary>
    public virtual async Task<string?> GetFormNameAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        var name = (await GetFormAsync(dc, ct))?.Name ?? AppResources.NotAvailable;
        return (name ?? string.Empty).Replace("/", "_");
    }

    /// <summary>
    /// Prefixes the parent entity name when there is one. For example, parent "Pump 1" and form
    /// "Check" give "Pump 1 - Check". Slashes in either part are replaced by underscores.
    /// </summary>
    public virtual async Task<string?> GetFormTitleAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        var title = await GetParentEntityNameAsync(dc, ct);
        var name = (await GetFormAsync(dc, ct))?.Name ?? AppResources.NotAvailable;
        return (title != null ? $"{title} - {name}" : name).Replace("/", "_");
    }

    /// <summary>
    /// Clears every cached field so the next call reloads contract, user, revision and related
    /// cases from the database.
    /// </summary>
    public virtual void InvalidateCache()
    {
        Contract = null;
        User = null;
        FormRevision = null;
        RelatedCases = null;
    }

    /// <summary>
    /// Picks the prefill format from the revision's runtime type. Native forms get dotted
    /// property-path keys, PDF forms get underscore-delimited tokens stamped with the given date or
    /// the current local time, and any other or missing revision gets an empty dictionary.
    /// </summary>
    public virtual async Task<IDictionary<string, object>> GetPreloadDataAsync(DbContext dc, DateTime? date = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        return await GetFormRevisionAsync(dc, ct) switch
        {
            WorkFormNativeRevision => await GetNativeFormPreloadDataAsync(dc, ct),
            WorkFormPDFRevision => await GetPdfFormPreloadDataAsync(dc, date ?? DateTime.Now, ct),
            _ => new Dictionary<string, object>(),
        };
    }

    /// <summary>
    /// Checks in order and stops at the first failure: a task exists, it is not a FormTask
    /// subclass, a contract resolves, the contract user may create cases, and at least one manual
    /// case category is available for the contract and the device's type. Each refusal after the
    /// task check is logged for diagnosis.
    /// </summary>
    public async Task<bool> AllowsCaseCreationAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        var task = await GetTaskAsync(dc, ct);
        if (task == null)
        {
            return false;
        }

        // IsSubclassOf is strict, so a task whose runtime type is exactly FormTask passes this
        // check, while derived form-task types are refused.
        if (task.GetType().IsSubclassOf(typeof(FormTask)))
        {
            Logger.LogInformation("The task is a form task");
            return false;
        }

        Contract ??= await GetContractAsync(dc, ct);
        if (Contract == null)
        {
            Logger.LogInformation("Cannot determine case creation permission without a contract, taskId: {TaskSyncId}", task.SyncId);
            // Logs only. The cases are tested top to bottom, so a PMTask with both Rule and Sr
            // logs the rule branch.
            switch (task)
            {
                case DeviceTask deviceTask:
                    Logger.LogInformation("DeviceTask, deviceId: {DeviceSyncId}, caseId: {CaseSyncId}, localContractId: {ContractId}", deviceTask.Device?.SyncId, deviceTask.Sr?.SyncId, deviceTask.Sr?.ContractId);
                    break;
                case PMTask pmTask when pmTask.Rule != null:
                    Logger.LogInformation("PMTask, ruleId: {RuleSyncId}, localContractId: {ContractId}", pmTask.Rule.SyncId, pmTask.Rule.ContractId);
                    break;
                case PMTask pmTask when pmTask.Sr != null:
                    Logger.LogInformation("PMTask, caseId: {CaseSyncId}, localContractId: {ContractId}", pmTask.Sr.SyncId, pmTask.Sr.ContractId);
                    break;
                case PMTask:
                    Logger.LogInformation("PMTask with no Rule or SR");
                    break;
            }

            return false;
        }

        // The same user is kept in the User field and reused by later calls on this instance.
        var user = User ??= await UserQueries.GetUserForContractAsync(dc, HasUserSession, Contract.Id, ct);
        if (user?.CanCreateCase(Contract.Id) != true)
        {
            Logger.LogInformation("User {UserId} has no permission to create case for contract {ContractSyncId}", User?.Id ?? 0, Contract.SyncId);
            return false;
        }

        var device = await GetDeviceAsync(dc, ct);
        // The device's type id may be null when the form has no device, and it is still passed as
        // the single filter entry.
        var availableCategories = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoriesAsync(dc, User, Contract.Id, [device?.TypeId], ct);
        if (availableCategories.Count != 0)
        {
            return true;
        }

        Logger.LogInformation("No case categories available for contract {ContractSyncId} and device type {DeviceTypeId}", Contract.SyncId, device?.TypeId);
        return false;
    }

    public async Task<bool> AllowsFieldCaseCreationAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        // && short-circuits, so the revision is loaded only when ordinary case creation is
        // allowed. The revision flag must be exactly true.
        return await AllowsCaseCreationAsync(dc, ct) && (FormRevision ??= await GetFormRevisionAsync(dc, ct))?.AllowsFieldSrCreation == true;
    }

    public async Task<bool> HasRelatedCasesAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        // Uses cached cases when present, otherwise runs the full query.
        var relatedCases = RelatedCases ?? await GetRelatedCasesAsync(dc, ct);
        return relatedCases.Count != 0;
    }

    /// <summary>
    /// Lists cases whose CreatedFromTaskId is this task, highest priority number first and newest
    /// first within a priority. The instance setting is read once before the query and passed into
    /// the projection. An empty list is returned when there is no task.
    /// </summary>
    public async Task<List<TaskCaseListModel>> GetRelatedCasesAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        var task = await GetTaskAsync(dc, ct);
        if (task == null)
        {
            return [];
        }

        var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);
        return await dc.Set<SR>()
            .GetDetailsForList()
            .Where(it => it.CreatedFromTaskId == task.Id)
            .OrderByDescending(it => it.Priority.PriorityNum).ThenByDescending(it => it.Created)
            .Select(it => it.ToTaskCaseListModel(
                it.State != null && it.State.IsOpen,
                true,
                instanceSetting))
            .ToListAsync(ct);
    }

    public virtual Task<bool> CanPauseFormAsync(DbContext dc, CancellationToken ct = default) => Task.FromResult(false);
    public virtual Task<bool> CanResumeFormAsync(DbContext dc, CancellationToken ct = default) => Task.FromResult(false);

    public async Task<int> GetFormPageAsync(DbContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        // Yields 0 both when there is no task and when no page has been stored.
        return (await GetTaskAsync(dc, ct))?.PageNum ?? 0;
    }

    /// <summary>
    /// Persists only the task's PageNum column without loading or overwriting the rest of the task
    /// row. Nothing happens when there is no task.
    /// </summary>
    public async Task SaveFormPageAsync(DbContext dc, int page, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));

        var currentTask = await GetTaskAsync(dc, ct);
        if (currentTask == null)
        {
            return;
        }

        // Reuses an instance the context already tracks with this id, because attaching a second
        // instance with the same key makes EF Core throw. Otherwise a stub holding only the id is
        // created.
        var task = dc.ChangeTracker.Entries<Data.Entities.Task>().Select(it => it.Entity).FirstOrDefault(it => it.Id == currentTask.Id) ?? CreateTaskPageStub(currentTask);
        var entry = dc.Entry(task);
        // Attaching puts the stub in the Unchanged state, so its default-valued properties are not
        // written back.
        if (entry.State == EntityState.Detached)
        {
            dc.Attach(task);
            entry = dc.Entry(task);
        }

        // A page of 0 or less is stored as null. For example, saving page 0 clears the stored
        // page, and GetFormPageAsync then returns 0. Marking the property modified forces the
        // UPDATE even when the value is unchanged.
        entry.Property(it => it.PageNum).CurrentValue = page > 0 ? page : null;
        entry.Property(it => it.PageNum).IsModified = true;
        await dc.SaveChangesAsync(ct);
    }

    public virtual Task<Data.Entities.Task?> GetMostRecentCompletedTaskAsync(DataContext dc, CancellationToken ct = default)
        => Task.FromResult<Data.Entities.Task?>(null);

    public virtual Task<List<WorkFormAttribute>> GetMostRecentCompletedTaskTypeAttributesAsync(DataContext dc, CancellationToken ct = default)
        => Task.FromResult(new List<WorkFormAttribute>());

    /// <summary>
    /// Builds "First Last" from the contract user. A null part becomes empty, so only FirstName
    /// "Ann" gives "Ann " with a trailing space. Returns null when no user resolves. With no
    /// contract, the lookup uses id 0.
    /// </summary>
    public async Task<string?> GetAuthorNameAsync(DbContext dc, CancellationToken ct = default)
    {
        User ??= await UserQueries.GetUserForContractAsync(dc, HasUserSession, (Contract ??= await GetContractAsync(dc, ct))?.Id ?? 0, ct);
        return User == null ? null : $"{User.FirstName} {User.LastName}";
    }

    /// <summary>
    /// Same resolution as GetAuthorNameAsync, but it logs a warning when no user is found so that
    /// subclasses relying on the user can be traced.
    /// </summary>
    protected virtual async Task<User?> GetUserForContractAsync(DbContext dc, CancellationToken ct)
    {
        User ??= await UserQueries.GetUserForContractAsync(dc, HasUserSession, (Contract ??= await GetContractAsync(dc, ct))?.Id ?? 0, ct);
        if (User == null)
        {
            Logger.LogWarning("Couldn't find user for contract {ContractId}", Contract?.Id);
        }

        return User;
    }

    /// <summary>
    /// Finds the most recent completed task of type T, other than the given one, whose form data
    /// uses the same revision and was created by the contract user. Returns null when the task,
    /// revision or user is missing.
    /// </summary>
    protected async Task<Data.Entities.Task?> GetLastCompletedTaskAsync<T>(DbContext dc, DataEntity task, CancellationToken ct = default) where T : Data.Entities.Task
    {
        if (task == null)
        {
            return null;
        }

        FormRevision ??= await GetFormRevisionAsync(dc, ct);
        if (FormRevision == null)
        {
            return null;
        }

        Contract ??= await GetContractAsync(dc, ct);
        // With no contract the lookup uses id 0; if no user is found there is no task to return.
        User ??= await UserQueries.GetUserForContractAsync(dc, HasUserSession, Contract?.Id ?? 0, ct);
        if (User == null)
        {
            return null;
        }

        // Results are not tracked, but identity resolution makes repeated rows share one instance.
        // Equal Created times are broken by the higher Id. Includes load the returned task's
        // FormData and Form.
        var workFormData = await dc.Set<WorkFormData>().AsNoTrackingWithIdentityResolution()
            .Include(it => it.Task.FormData)
            .Include(it => it.Task.Form)
            .OrderByDescending(it => it.Created)
            .ThenByDescending(it => it.Id)
            .FirstOrDefaultAsync(it => it.Revision.Id == FormRevision.Id && it.CreatedBy.Id == User!.Id && it.Task is T && it.Task.Id != task.Id && it.Task.FormData != null && it.Task.Status == TaskStatus.Completed, ct);
        return workFormData?.Task;
    }

    private async Task<WorkForm?> GetFormAsync(DbContext dc, CancellationToken ct = default)
    {
        FormRevision ??= await GetFormRevisionAsync(dc, ct);
        return FormRevision?.Form;
    }

    /// <summary>
    /// The stub must have the task's concrete type so EF Core maps it to the right entity in the
    /// task hierarchy. Only the four listed types are supported, and any other type throws
    /// NotSupportedException before anything is attached.
    /// </summary>
    private static Data.Entities.Task CreateTaskPageStub(Data.Entities.Task task) => task switch
    {
        DeviceTask => new DeviceTask { Id = task.Id },
        PMTask => new PMTask { Id = task.Id },
        SRFormTask => new SRFormTask { Id = task.Id },
        WTFormTask => new WTFormTask { Id = task.Id },
        _ => throw new NotSupportedException($"Unsupported task type for page save: {task.GetType().FullName ?? "Unknown"}"),
    };

    /// <summary>
    /// Scans the form description for export tags and returns what the caller needs to write form
    /// values back to custom fields. This is the matched field mappings plus the current device and
    /// case custom-field models. Returns null when there is no description or when no tag of any
    /// kind is found.
    /// </summary>
    protected async Task<CustomFieldFormSaveData?> DoGetCustomFieldFormSaveDataAsync(DataContext dc, CancellationToken ct = default)
    {
        var description = (await GetFormRevisionAsync(dc, ct))?.Form?.Description;
        if (description == null)
        {
            return null;
        }

        var deviceFieldConfigurations = GetFormFieldsToExport(description, ExtractDeviceCustomFieldTagRegex(), CustomFieldEntityType.Device);
        var caseFieldConfigurations = GetFormFieldsToExport(description, ExtractCaseCustomFieldTagRegex(), CustomFieldEntityType.Sr);
        var pdfForm = GetPdfFormSaveToCustomFieldData(description);
        if (!deviceFieldConfigurations.Any() && !caseFieldConfigurations.Any() && pdfForm == null)
        {
            return null;
        }

        return new CustomFieldFormSaveData
        {
            DeviceCustomFieldsModel = deviceFieldConfigurations.Any() || pdfForm != null ? await GetDeviceCustomFieldsModelAsync(dc, ct) : null,
            CaseCustomFieldsModel = caseFieldConfigurations.Any() ? await GetCaseCustomFieldsModelAsync(dc, ct) : null,
            PdfFormSaveData = pdfForm,
            FieldSaveConfigurations = deviceFieldConfigurations.Union(caseFieldConfigurations).ToArray(),
        };
    }

    /// <summary>
    /// Tries each CustomFieldFormSaveType in the order Enum.GetValues returns them, looking for a
    /// "value=..." line where value is that member's EnumMember text. The first member with a match
    /// wins, and only its first match is used.
    /// </summary>
    private static PdfFormSaveData? GetPdfFormSaveToCustomFieldData(string? text)
    {
        foreach (var formSaveType in Enum.GetValues(typeof(CustomFieldFormSaveType)).Cast<CustomFieldFormSaveType>())
        {
            var attributeName = GetConfiguration(formSaveType.GetEnumMemberAttributeValue(), text ?? string.Empty).FirstOrDefault();
            if (attributeName != null)
            {
                return new PdfFormSaveData
                {
                    AttributeName = attributeName,
                    FormSaveType = formSaveType,
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Each tag value either maps explicitly as "FormField|CustomField" or names just the custom
    /// field. For example, "A|B" maps form field A to custom field B, and "A|B|C" also gives A and
    /// B, ignoring the rest.
    /// </summary>
    private static IList<CustomFieldSaveConfiguration> GetFormFieldsToExport(string? text, Regex regex, CustomFieldEntityType type)
    {
        var exportFormFieldToCustomFields = GetConfiguration(regex, text ?? string.Empty).ToArray();
        if (exportFormFieldToCustomFields.Length == 0)
        {
            return [];
        }

        var formFieldSaveConfigurations = new List<CustomFieldSaveConfiguration>();
        foreach (var parts in exportFormFieldToCustomFields.Select(customFieldMapValue => customFieldMapValue.Split("|")))
        {
            if (parts.Length > 1)
            {
                formFieldSaveConfigurations.Add(new CustomFieldSaveConfiguration { FormFieldName = parts[0], CustomFieldName = parts[1], EntityType = type });
            }
            else
            {
                // With no pipe, the form field name is derived from the custom field name. For
                // example, "Serial Number" becomes "_CF_SerialNumber_" for a device, or
                // "_Case_CF_SerialNumber_" for a case, matching the token keys used in PDF
                // prefill.
                formFieldSaveConfigurations.Add(new CustomFieldSaveConfiguration { FormFieldName = CustomFieldKey(parts[0], type == CustomFieldEntityType.Sr ? CaseCustomFieldPrefix : string.Empty), CustomFieldName = parts[0], EntityType = type });
            }
        }

        return formFieldSaveConfigurations;
    }

    /// <summary>
    /// Returns the text after "tag=" up to the end of each line, one entry per occurrence, in
    /// document order.
    /// </summary>
    private static IEnumerable<string> GetConfiguration(Regex regex, string text) => regex.Matches(text).Select(it => it.Groups["Tag"].Value);

    /// <summary>
    /// The tag is inserted into the pattern as given, so its characters are read as regex syntax.
    /// </summary>
    private static IEnumerable<string> GetConfiguration(string tag, string text) => Regex.Matches(text, $"{tag}=(?<Tag>[^\n]+)").Select(it => it.Groups["Tag"].Value);

    /// <summary>
    /// Neither literal contains the other, so a line with "EXTRACT_CASE_CF=" is not picked up as a
    /// device tag.
    /// </summary>
    [GeneratedRegex("EXTRACT_CF=(?<Tag>[^\n]+)")]
    private static partial Regex ExtractDeviceCustomFieldTagRegex();

    [GeneratedRegex("EXTRACT_CASE_CF=(?<Tag>[^\n]+)")]
    private static partial Regex ExtractCaseCustomFieldTagRegex();

    /// <summary>
    /// Loads the device's custom fields for the session user, hidden ones included, through the
    /// shared action. Returns null when the form has no device.
    /// </summary>
    private async Task<EntityCustomFieldsModel?> GetDeviceCustomFieldsModelAsync(DataContext dc, CancellationToken ct)
    {
        var entity = await GetDeviceAsync(dc, ct);
        return entity == null ? null : await new GetEntityCustomFieldsAction<DeviceCustomFieldsEntity>
        {
            Entity = new DeviceCustomFieldsEntity(HasUserSession, entity.Id),
            UserSyncId = HasUserSession.UserSession.UserId,
            FileManager = FileManager,
            IncludeHidden = true,
        }.Execute(dc, ct);
    }

    /// <summary>
    /// The case counterpart of GetDeviceCustomFieldsModelAsync, also including hidden fields.
    /// </summary>
    private async Task<EntityCustomFieldsModel?> GetCaseCustomFieldsModelAsync(DataContext dc, CancellationToken ct)
    {
        var entity = await GetCaseAsync(dc, ct);
        return entity == null ? null : await new GetEntityCustomFieldsAction<CaseCustomFieldsEntity>
        {
            Entity = new CaseCustomFieldsEntity(entity.Id),
            UserSyncId = HasUserSession.UserSession.UserId,
            FileManager = FileManager,
            IncludeHidden = true,
        }.Execute(dc, ct);
    }

    /// <summary>
    /// Builds native-form prefill keyed by dotted property paths. Missing entities leave null
    /// values under every key, so the key set is fixed.
    /// </summary>
    private async Task<IDictionary<string, object>> GetNativeFormPreloadDataAsync(DbContext dc, CancellationToken ct)
    {
        var device = await GetDeviceAsync(dc, ct);
        var @case = await GetCaseAsync(dc, ct);
        var workTicket = await GetWorkTicketAsync(dc, ct);
        // The projection runs in the database, so a device without an asset or model yields null
        // fields rather than failing. The query runs only when a device exists.
        var asset = device != null
            ? await dc.Set<Device>().AsNoTracking()
                .Where(it => it.Id == device.Id)
                .Select(it => new
                {
                    ManufacturerName = it.Asset!.Model!.Manufacturer!.Name,
                    ModelName = it.Asset!.Model!.Name,
                    SerialNum = it.Asset!.SerialNum,
                    Tag = it.Asset!.Tag,
                })
                .FirstOrDefaultAsync(ct)
            : null;
        return new Dictionary<string, object>
        {
            ["device.name"] = device?.ResolveName!,
            ["device.description"] = device?.Description!,
            ["device.type.name"] = device?.Type?.Name!,
            ["device.location.fullPathName"] = device?.Location?.FullPathName!,
            ["device.tag"] = device?.Tag!,
            ["device.asset.model.manufacturer.name"] = asset?.ManufacturerName!,
            ["device.asset.model.name"] = asset?.ModelName!,
            ["device.asset.serialNum"] = asset?.SerialNum!,
            ["device.asset.tag"] = asset?.Tag!,
            ["sr.location.fullPathName"] = @case?.Location?.FullPathName!,
            ["wt.location.fullPathName"] = workTicket?.Location?.FullPathName!,
        };
    }

    /// <summary>
    /// Public entry point for PDF tokens with an explicit date. It uses the same builder as
    /// GetPreloadDataAsync.
    /// </summary>
    public Task<IDictionary<string, object>> GetPdfTokenValuesAsync(DbContext dc, DateTime date, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc, nameof(dc));
        return GetPdfFormPreloadDataAsync(dc, date, ct);
    }

    /// <summary>
    /// Token order matters only for the early return. Date, user and contract tokens are always
    /// set, while device and case tokens, which need the user for read-permission checks, are added
    /// only when UserQueries resolves a user.
    /// </summary>
    private async Task<IDictionary<string, object>> GetPdfFormPreloadDataAsync(DbContext dc, DateTime date, CancellationToken ct)
    {
        var dictionary = new Dictionary<string, object>();
        SetupDateValues(dictionary, date);
        await SetupUserValues(dc, dictionary, ct);
        await SetupContractValues(dc, dictionary, ct);

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct);
        if (user == null)
        {
            return dictionary;
        }

        await SetupDeviceValues(dc, user, dictionary, ct);
        await SetupCaseValues(dc, user, dictionary, ct);

        return dictionary;
    }

    /// <summary>
    /// For a time of 14:07:09, the 12-hour keys show "2:07 PM" and the 24-hour keys show
    /// "14:07:09". The UTC-named keys differ only in year-first date order, because the date is
    /// formatted as passed with no time zone conversion.
    /// </summary>
    private static void SetupDateValues(IDictionary<string, object> dictionary, DateTime date)
    {
        dictionary["_CurrentDate_"] = date.ToString(DateFormat, CultureInfo.InvariantCulture);
        dictionary["_CurrentDateUTC_"] = date.ToString(DateUtcFormat, CultureInfo.InvariantCulture);
        dictionary["_CurrentDateTime_"] = date.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        dictionary["_CurrentDateTimeUTC_"] = date.ToString(DateTimeUtcFormat, CultureInfo.InvariantCulture);
        dictionary["_CurrentDateTime24_"] = date.ToString(DateTime24Format, CultureInfo.InvariantCulture);
        dictionary["_CurrentDateTime24UTC_"] = date.ToString(DateTime24UtcFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The session user must exist. Otherwise InvalidOperationException aborts the whole PDF
    /// prefill. The contact info is included for the email token.
    /// </summary>
    private async Task SetupUserValues(DbContext dc, IDictionary<string, object> dictionary, CancellationToken ct)
    {
        var user = await dc.Set<User>().AsNoTracking().Include(it => it.ContactInfo).FirstOrDefaultAsync(it => it.SyncId == HasUserSession.UserSession.UserId, ct) ?? throw new InvalidOperationException("user");
        dictionary["_UserName_"] = GetUserName(user);
        dictionary["_UserSalutation_"] = user.Salutation ?? string.Empty;
        dictionary["_UserFirstName_"] = user.FirstName ?? string.Empty;
        dictionary["_UserMiddleName_"] = user.MiddleName ?? string.Empty;
        dictionary["_UserLastName_"] = user.LastName ?? string.Empty;
        dictionary["_UserSuffix_"] = user.Suffix ?? string.Empty;
        dictionary["_UserFullName_"] = user.FullName ?? string.Empty;
        dictionary["_UserEmail_"] = user.ContactInfo?.Email ?? string.Empty;
    }

    /// <summary>
    /// Joins the non-null name parts with single spaces. For example, First "Ann", Middle null,
    /// Last "Lee" and Suffix null give "Ann Lee".
    /// </summary>
    private static string GetUserName(PersonBase user)
    {
        var parts = new List<string>();
        if (user.FirstName != null)
        {
            parts.Add(user.FirstName);
        }

        if (user.MiddleName != null)
        {
            parts.Add(user.MiddleName);
        }

        if (user.LastName != null)
        {
            parts.Add(user.LastName);
        }

        if (user.Suffix != null)
        {
            parts.Add(user.Suffix);
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Every contract token is always set, empty when there is no contract. The contract is
    /// reloaded with its customer and contractor, bypassing the cached Contract field.
    /// </summary>
    private async Task SetupContractValues(DbContext dc, IDictionary<string, object> dictionary, CancellationToken ct)
    {
        var currentContract = await GetContractAsync(dc, ct);
        if (currentContract != null)
        {
            currentContract = await dc.Set<Contract>().AsNoTracking().Include(it => it.Customer).Include(it => it.Contractor).FirstOrDefaultAsync(it => it.Id == currentContract.Id, ct);
        }

        dictionary["_ContractName_"] = currentContract?.Name ?? string.Empty;
        dictionary["_ContractNumber_"] = currentContract?.Number ?? string.Empty;
        dictionary["_ContractDescription_"] = currentContract?.Description ?? string.Empty;
        dictionary["_ContractCustomer_"] = currentContract?.Customer?.Name ?? string.Empty;
        dictionary["_ContractCustomerAbbreviation_"] = currentContract?.Customer?.Abbreviation ?? string.Empty;
        dictionary["_ContractCustomerDescription_"] = currentContract?.Customer?.Description ?? string.Empty;
        dictionary["_ContractContractor_"] = currentContract?.Contractor?.Name ?? string.Empty;
        dictionary["_ContractContractorAbbreviation_"] = currentContract?.Contractor?.Abbreviation ?? string.Empty;
        dictionary["_ContractContractorDescription_"] = currentContract?.Contractor?.Description ?? string.Empty;
    }

    private async Task SetupDeviceValues(DbContext dc, User user, IDictionary<string, object> dictionary, CancellationToken ct)
    {
        var device = await GetDeviceAsync(dc, ct);
        if (device == null)
        {
            return;
        }

        // Reloaded untracked, with the navigations and custom-field values the tokens below read.
        device = await dc.Set<Device>()
            .Include(it => it.Type)
            .Include(it => it.Parent)
            .Include(it => it.MaterializedPath)
            .Include(it => it.Asset)
            .Include(it => it.Location)
            .Include(it => it.Children).ThenInclude(it => it.Type)
            .GetCustomFieldValues()
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == device.Id, ct);

        dictionary["_DeviceName_"] = device?.Name ?? string.Empty;
        dictionary["_DeviceDisplayName_"] = device?.DisplayName ?? string.Empty;
        dictionary["_DeviceType_"] = device?.Type?.Name ?? string.Empty;
        dictionary["_DeviceLocation_"] = device?.Location?.Name ?? string.Empty;
        dictionary["_DeviceDescription_"] = device?.Description ?? string.Empty;
        dictionary["_DeviceParent_"] = device?.Parent?.Name ?? string.Empty;

        // Collects ancestor devices of the System class, ordered from the top of the tree down.
        var systems = new List<Device>();
        if (device?.Parent != null)
        {
            var materializedPaths = new List<string>();
            // Builds every ancestor path from the materialized path, leaving out the device
            // itself. For example, "/1/5/9/" trims to "1/5/9", keeps 1 and 5, and produces "/1"
            // then "/1/5". These are matched exactly against stored paths.
            foreach (var path in device.MaterializedPath.Path.Trim('/').Split("/").SkipLast(1))
            {
                materializedPaths.Add($"{materializedPaths.LastOrDefault()}/{path}");
            }

            systems = await dc.Set<Device>()
                .Join(dc.Set<DeviceType>(), d => d.TypeId, deviceType => deviceType.Id, (d, deviceType) => new { Device = d, deviceType.DeviceClass })
                .Where(it => materializedPaths.Contains(it.Device.MaterializedPath.Path) && it.DeviceClass == DeviceClass.System)
                .OrderBy(it => it.Device.MaterializedPath.Path)
                .Select(it => it.Device)
                .AsNoTracking()
                .ToListAsync(ct);
        }

        // The first system is the topmost and the last is the nearest. For example, systems North
        // and Pump give TopLevel "North", System "Pump" and Full "North \ Pump".
        dictionary["_TopLevelSystem_"] = systems.FirstOrDefault()?.Name ?? string.Empty;
        dictionary["_System_"] = systems.LastOrDefault()?.Name ?? string.Empty;
        dictionary["_FullSystem_"] = systems.Any() ? string.Join(" \\ ", systems.Select(it => it.Name)) : string.Empty;

        DeviceLink? link = null;
        // A device whose name ends in "-A" or "-Z" is treated as a termination point. The link is
        // looked up by the parent as its provider.
        if (device?.Parent != null && (device.Name?.EndsWith("-A") == true || device.Name?.EndsWith("-Z") == true))
        {
            link = await dc.Set<DeviceLink>()
                .Include(it => it.From)
                .Include(it => it.To)
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.Provider.Id == device.Parent.Id, ct);
        }

        // An "-A" device takes the link's From name, a "-Z" device takes its To name, and any
        // other device gets an empty value.
        dictionary["_DeviceTerminationSE_"] = device?.Name?.EndsWith("-A") == true
            ? link?.From?.Name ?? string.Empty
            : device?.Name?.EndsWith("-Z") == true
                ? link?.To?.Name ?? string.Empty
                : string.Empty;

        // For a device of the Link class, the link whose provider is the device's parent supplies
        // the from and to names.
        DeviceLink? parentLink = null;
        if (device?.Type?.DeviceClass == DeviceClass.Link)
        {
            parentLink = await dc.Set<DeviceLink>()
                .Include(it => it.From)
                .Include(it => it.To)
                .AsNoTracking()
                .FirstOrDefaultAsync(it => it.Provider.Id == device.Parent!.Id, ct);
        }

        dictionary["_LinkFromName_"] = parentLink?.From?.Name ?? string.Empty;
        dictionary["_LinkToName_"] = parentLink?.To?.Name ?? string.Empty;
        // Termination names come from the first LinkPoint child whose name ends in "-A" or "-Z".
        // The value is empty when no such child exists.
        dictionary["_LinkTerminationFromName_"] = device?.Children.FirstOrDefault(it => it.Type != null && it.Type.DeviceClass == DeviceClass.LinkPoint && it.Name?.EndsWith("-A") == true)?.Name ?? string.Empty;
        dictionary["_LinkTerminationToName_"] = device?.Children.FirstOrDefault(it => it.Type != null && it.Type.DeviceClass == DeviceClass.LinkPoint && it.Name?.EndsWith("-Z") == true)?.Name ?? string.Empty;

        if (device?.Type != null)
        {
            // Adds one token per named attribute of the device type. An attribute with no
            // read-permission entity is always included, and otherwise the user needs Read on it.
            // Only the first value of a multi-value field is used.
            var customFieldValues = device.GetCustomFieldValues();
            foreach (var attribute in await dc.Set<DeviceTypeAttribute>()
                .Include(it => it.Attribute).ThenInclude(it => it!.Group)
                .Include(it => it.Attribute).ThenInclude(it => it!.ChoiceValues).ThenInclude(it => it.FilterBy).ThenInclude(it => it.FilterBy)
                .Include(it => it.ChoiceDefaultValue)
                .Include(it => it.DefaultFile)
                .Include(it => it.Attribute).ThenInclude(it => it!.Contracts).ThenInclude(it => it.Contract)
                .Where(it => it.Attribute.Name != null && it.DeviceTypeId == device.TypeId)
                .Select(it => it.Attribute)
                .AsNoTracking()
                .ToListAsync(ct))
            {
                if (attribute.ReadPermission?.Entity == null || user.HasPermission(attribute.ReadPermission.Entity, PermissionMode.Read))
                {
                    dictionary[CustomFieldKey(attribute.Name!)] = CustomFieldValue(customFieldValues.CustomFieldValues(attribute, FileManager).FirstOrDefault());
                }
            }
        }

        // Location tokens use an empty prefix here, and the case location later uses "_Case", so
        // the two sets don't collide.
        await SetupLocationValues(dc, user, dictionary, device?.Location, string.Empty, ct);
        await SetupAssetValues(dc, user, dictionary, device?.Asset, ct);
    }

    /// <summary>
    /// Every asset token is always set, empty when there is no asset. The asset is reloaded with
    /// state, condition, assignee and model details.
    /// </summary>
    private async Task SetupAssetValues(DbContext dc, User user, IDictionary<string, object> dictionary, Asset? asset, CancellationToken ct)
    {
        if (asset != null)
        {
            asset = await dc.Set<Asset>().AsNoTracking()
                .Include(it => it.State)
                .Include(it => it.ConditionCode)
                .Include(it => it.AssignedTo)
                .Include(it => it.Model).ThenInclude(it => it!.Type)
                .Include(it => it.Model).ThenInclude(it => it!.Manufacturer)
                .GetCustomFieldValues()
                .FirstOrDefaultAsync(it => it.Id == asset.Id, ct);
        }

        dictionary["_AssetSerial_"] = asset?.SerialNum ?? string.Empty;
        dictionary["_AssetJob_"] = asset?.Job ?? string.Empty;
        dictionary["_AssetCostCode_"] = asset?.CostCode ?? string.Empty;
        dictionary["_AssetTag_"] = asset?.Tag ?? string.Empty;
        dictionary["_AssetState_"] = asset?.State?.Name ?? string.Empty;
        dictionary["_AssetCondition_"] = asset?.ConditionCode?.Name ?? string.Empty;
        dictionary["_AssetAssignedToFullName_"] = asset?.AssignedTo?.FullName ?? string.Empty;
        dictionary["_AssetModel_"] = asset?.Model?.Name ?? string.Empty;
        dictionary["_AssetType_"] = asset?.Model?.Type?.Name ?? string.Empty;
        dictionary["_AssetManufacturer_"] = asset?.Model?.Manufacturer?.Name ?? string.Empty;

        // Asset custom fields are keyed with the "_Asset" prefix. For example, attribute "Color"
        // gives "_Asset_CF_Color_". The permission rule is the same as for device fields.
        if (asset?.Model?.Type != null)
        {
            var customFieldValues = asset.GetCustomFieldValues();
            foreach (var attribute in await dc.Set<AssetTypeAttribute>()
                .Include(it => it.Attribute)
                .Where(it => it.Attribute.Name != null && it.AssetType.Id == asset.Model.Type.Id)
                .Select(it => it.Attribute)
                .AsNoTracking()
                .ToListAsync(ct))
            {
                if (attribute.ReadPermission?.Entity == null || user.HasPermission(attribute.ReadPermission.Entity, PermissionMode.Read))
                {
                    dictionary[CustomFieldKey(attribute.Name!, "_Asset")] = CustomFieldValue(customFieldValues.CustomFieldValues(attribute, FileManager).FirstOrDefault());
                }
            }
        }
    }

    /// <summary>
    /// Sets location tokens under the given prefix. Every key is written even when the location is
    /// null, so templates always find their tokens.
    /// </summary>
    private async Task SetupLocationValues(DbContext dc, User user, IDictionary<string, object> dictionary, Location? location, string prefix, CancellationToken ct)
    {
        if (location != null)
        {
            location = await dc.Set<Location>().AsNoTracking()
                .Include(it => it.Type)
                .Include(it => it.Address)
                .Include(it => it.Parent)
                .Include(it => it.MaterializedPath)
                .GetCustomFieldValues()
                .FirstOrDefaultAsync(it => it.Id == location.Id, ct);
        }

        var systems = new List<Location>();
        // Same ancestor-path derivation as for devices, but every ancestor location counts, with
        // no class filter.
        if (location?.Parent != null)
        {
            var materializedPaths = new List<string>();
            foreach (var path in location.MaterializedPath.Path.Trim('/').Split("/").SkipLast(1))
            {
                materializedPaths.Add($"{materializedPaths.LastOrDefault()}/{path}");
            }

            systems = await dc.Set<Location>()
                .Where(it => materializedPaths.Contains(it.MaterializedPath.Path))
                .OrderBy(it => it.MaterializedPath.Path)
                .AsNoTracking()
                .ToListAsync(ct);
        }

        dictionary[$"{prefix}_LocationDescription_"] = location?.Description ?? string.Empty;
        dictionary[$"{prefix}_TopLevelLocation_"] = systems.FirstOrDefault()?.Name ?? string.Empty;
        // ParentLocation is the nearest ancestor. The location itself is appended only after this,
        // so FullLocation ends with its own name.
        dictionary[$"{prefix}_ParentLocation_"] = systems.LastOrDefault()?.Name ?? string.Empty;
        if (location != null)
        {
            systems.Add(location);
        }

        dictionary[$"{prefix}_FullLocation_"] = systems.Any() ? string.Join(" \\ ", systems.Select(it => it.Name)) : string.Empty;
        dictionary[$"{prefix}_LocationCountry_"] = location?.Address?.Country?.GetEnumMemberAttributeValue() ?? string.Empty;
        dictionary[$"{prefix}_LocationZip_"] = location?.Address?.ZipCode ?? string.Empty;
        dictionary[$"{prefix}_LocationType_"] = location?.Type?.Name ?? string.Empty;

        // The region's EnumMember text is split on "_", and the second part is kept when there is
        // one. For example, "AA_BB" gives "BB", and text without "_" is used whole.
        string? state = null;
        if (location?.Address?.Region != null)
        {
            state = location.Address.Region.GetEnumMemberAttributeValue();
            var parts = state.Split("_");
            if (parts.Length > 1)
            {
                state = parts[1];
            }
        }

        dictionary[$"{prefix}_LocationState_"] = state ?? string.Empty;
        dictionary[$"{prefix}_LocationCity_"] = location?.Address?.City ?? string.Empty;
        dictionary[$"{prefix}_LocationAddress_"] = location?.Address?.Address1 ?? string.Empty;
        dictionary[$"{prefix}_LocationAddress2_"] = location?.Address?.Address2 ?? string.Empty;
        // The separator is always present. City "C" and state "S" give "C, S", and with neither
        // the value is ", ".
        dictionary[$"{prefix}_LocationCityState_"] = $"{location?.Address?.City ?? string.Empty}, {state ?? string.Empty}";

        if (location?.Type != null)
        {
            var customFieldValues = location.GetCustomFieldValues();
            foreach (var attribute in await dc.Set<LocationTypeAttribute>()
                .Include(it => it.Attribute)
                .Where(it => it.Attribute.Name != null && it.LocationTypeId == location.Type!.Id)
                .Select(it => it.Attribute)
                .AsNoTracking()
                .ToListAsync(ct))
            {
                if (attribute.ReadPermission?.Entity == null || user.HasPermission(attribute.ReadPermission.Entity, PermissionMode.Read))
                {
                    dictionary[CustomFieldKey(attribute.Name!, $"{prefix}_Location")] = CustomFieldValue(customFieldValues.CustomFieldValues(attribute, FileManager).FirstOrDefault());
                }
            }
        }
    }

    /// <summary>
    /// Sets case tokens, then the case location tokens under the "_Case" prefix. Nothing, including
    /// the location tokens, is set when the form has no case.
    /// </summary>
    private async Task SetupCaseValues(DbContext dc, User user, IDictionary<string, object> dictionary, CancellationToken ct)
    {
        var @case = await GetCaseAsync(dc, ct);
        if (@case == null)
        {
            return;
        }

        @case = await dc.Set<SR>().AsNoTracking()
            .Include(it => it.Priority)
            .Include(it => it.Category)
            .Include(it => it.Contract).ThenInclude(it => it!.Customer)
            .Include(it => it.Location)
            .Include(it => it.CreatedBy)
            .Include(it => it.UpdatedBy)
            .Include(it => it.Devices).ThenInclude(it => it.Device)
            .GetCustomFieldValues(true)
            .FirstOrDefaultAsync(it => it.Id == @case.Id, ct);

        dictionary["_CaseNumber_"] = @case?.Number ?? string.Empty;
        dictionary["_CaseExternalNumber_"] = @case?.ExternalNumber ?? string.Empty;
        dictionary["_CaseName_"] = @case?.Name ?? string.Empty;
        // Both the name and summary tokens carry the case's Name.
        dictionary["_CaseSummary_"] = @case?.Name ?? string.Empty;
        dictionary["_CasePriorityName_"] = @case?.Priority?.Name ?? string.Empty;
        dictionary["_CaseCategoryName_"] = @case?.Category?.Name ?? string.Empty;
        dictionary["_CaseContractName_"] = @case?.Contract?.Name ?? string.Empty;
        dictionary["_CaseContractCustomerName_"] = @case?.Contract?.Customer?.Name ?? string.Empty;
        dictionary["_CaseCreatedByFullName_"] = @case?.CreatedBy?.FullName ?? string.Empty;
        dictionary["_CaseUpdatedByFullName_"] = @case?.UpdatedBy?.FullName ?? string.Empty;
        // Element names are joined with a comma and no space.
        dictionary["_CaseSystemElementList_"] = @case != null ? string.Join(",", @case.GetDevices().Select(it => it.ResolveName)) : string.Empty;
        dictionary["_CaseReportedOn_"] = @case?.ReportedOn?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;
        dictionary["_CaseUpdated_"] = @case?.Updated?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;
        dictionary["_CaseDueDate_"] = @case?.DueDate?.ToString(DateFormat, CultureInfo.InvariantCulture) ?? string.Empty;

        if (@case?.Category != null)
        {
            var customFieldValues = @case.GetCustomFieldValues();
            // Case custom fields come from the category's attributes and are keyed like
            // "_Case_CF_Name_", with the same read-permission rule as device fields.
            foreach (var attribute in await dc.Set<SRCategoryAttribute>()
                .Include(it => it.Attribute.ReadPermission)
                .Where(it => it.Attribute.Name != null && it.CategoryId == @case.Category.Id)
                .Select(it => it.Attribute)
                .AsNoTracking()
                .ToListAsync(ct))
            {
                if (attribute.ReadPermission?.Entity == null || user.HasPermission(attribute.ReadPermission.Entity, PermissionMode.Read))
                {
                    dictionary[CustomFieldKey(attribute.Name!, CaseCustomFieldPrefix)] = CustomFieldValue(customFieldValues.CustomFieldValues(attribute, FileManager).FirstOrDefault());
                }
            }
        }

        await SetupLocationValues(dc, user, dictionary, @case?.Location, CaseCustomFieldPrefix, ct);
    }

    /// <summary>
    /// Keeps only letters and digits as word characters, then capitalizes each word and lowercases
    /// the rest. For example, "serial-number 2" gives "_CF_SerialNumber2_", or
    /// "_Case_CF_SerialNumber2_" with the "_Case" prefix. A name with no letters or digits gives
    /// "_CF__".
    /// </summary>
    private static string CustomFieldKey(string name, string prefix = "")
    {
        var parts = new string(name.Select(it => char.IsLetterOrDigit(it) ? it : ' ').ToArray()).Split(" ", StringSplitOptions.RemoveEmptyEntries).Select(it => it.First().ToString().ToUpper() + it[1..].ToLower());
        return $"{prefix}_CF_{string.Join(string.Empty, parts)}_";
    }

    /// <summary>
    /// Returns an empty string for a missing value. Date and datetime attributes return the
    /// DateTime itself, not text, so the consumer formats it. Any non-DateTime value for such an
    /// attribute yields an empty string.
    /// </summary>
    private static object CustomFieldValue(CustomFieldValue? value)
    {
        if (value?.Value == null)
        {
            return string.Empty;
        }

        if (value.Attribute.Datatype is EavDatatype.Date or EavDatatype.Datetime)
        {
            return value.Value is DateTime dateTime ? dateTime : string.Empty;
        }

        // Any other datatype is rendered through StringValue.
        return value.StringValue();
    }
}
