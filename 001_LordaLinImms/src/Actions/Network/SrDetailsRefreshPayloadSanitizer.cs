/*
 * Prepares a server refresh payload of service-request DTOs so the device can import it. Closed
 * work tickets that are new to the device can be dropped. Fields the payload left empty are
 * back-filled from local entities through a DataMapper, and payload values that are present are
 * kept. Normalization then collects a set of import roots and walks everything reachable from them
 * by reflection, marking every other model object reference-only. The walk uses reference-identity
 * sets, so shared or cyclic objects are handled once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;

namespace LordaLin.Imms.Actions.Network;

public static class SrDetailsRefreshPayloadSanitizer
{
    /// <summary>
    /// The result is blank when it is null, its Data is null or empty, or every element is null.
    /// For example, Data [null, null] is blank, and the passes below then do nothing.
    /// </summary>
    public static bool IsBlank(MobileListResult<SR_MDTO>? result)
    {
        return result?.Data is null || result.Data.Count == 0 || result.Data.All(it => it is null);
    }

    /// <summary>
    /// Drops null tickets and closed tickets from each SR. A closed ticket stays only if the device
    /// already has its Id. For example, with existing {7}, closed ticket 7 is kept, closed ticket 8
    /// is removed, and open tickets are always kept.
    /// </summary>
    public static void FilterClosedNewWorkTicketsForSustainment(
        MobileListResult<SR_MDTO>? result,
        ISet<long>? existingWorkTicketSyncIds)
    {
        if (IsBlank(result)) return;
        // A null set acts as empty, so every closed ticket is removed.
        existingWorkTicketSyncIds ??= new HashSet<long>();

        foreach (var mobileSr in result!.Data.Where(it => it?.WorkTickets != null))
        {
            // Replaces the ticket collection with a new array and keeps the original order.
            mobileSr.WorkTickets = mobileSr.WorkTickets
                .Where(it => it != null)
                .Where(it => existingWorkTicketSyncIds.Contains(it.Id) || !IsClosed(it))
                .ToArray();
        }
    }

    /// <summary>
    /// Finds the payload SR whose Id equals the local case's SyncId and fills its blanks from the
    /// local case. Each payload work ticket with a local ticket of the same sync id is filled the
    /// same way, with fallbacks from the case after that.
    /// </summary>
    public static void PreserveRequiredReferences(
        MobileListResult<SR_MDTO>? result,
        SR? localCase,
        WT? localWorkTicket = null,
        IEnumerable<WT>? localWorkTickets = null,
        IReadOnlySet<long>? leadClearedWorkTicketSyncIds = null)
    {
        // The pattern `is not > 0` rejects a null case, a null SyncId and a non-positive SyncId
        // alike.
        if (IsBlank(result) || localCase?.SyncId is not > 0) return;
        var mapper = new Data.DataMapper();
        // Only the first matching SR is patched, so duplicate entries with the same Id keep their
        // server values.
        var mobileCase = result!.Data.FirstOrDefault(it => it != null && it.Id == localCase.SyncId!.Value);
        if (mobileCase is null) return;
        PreserveMissingRootProperties(mobileCase, localCase, mapper);
        // These lines act only when the merge above left the property null. ToRefOnly gives a
        // reference-only DTO, or null when the entity lacks a positive SyncId.
        mobileCase.Contract ??= ToRefOnly<Contract, Contract_DTO>(localCase.Contract, mapper);
        mobileCase.Category ??= ToRefOnly<SRCategory, SRCategory_DTO>(localCase.Category, mapper);
        mobileCase.State ??= ToRefOnly<SRState, SRState_DTO>(localCase.State, mapper);
        if (mobileCase.WorkTickets is null) return;

        // Tickets without a positive SyncId are ignored. When two tickets share a SyncId, the
        // first one in the sequence wins.
        var localWorkTicketsBySyncId = (localWorkTickets ?? [])
            .Where(it => it?.SyncId is > 0)
            .Select(it => new { WorkTicket = it, SyncId = it.SyncId!.Value })
            .GroupBy(it => it.SyncId)
            .ToDictionary(it => it.Key, it => it.First().WorkTicket);
        // The single ticket passed in replaces any list entry that has the same SyncId.
        if (localWorkTicket?.SyncId is > 0) localWorkTicketsBySyncId[localWorkTicket.SyncId.Value] = localWorkTicket;

        foreach (var mobileWorkTicket in mobileCase.WorkTickets.Where(it => it != null))
        {
            // Payload tickets with no local counterpart are skipped completely, including the
            // case-level fallbacks below.
            if (!localWorkTicketsBySyncId.TryGetValue(mobileWorkTicket.Id, out var localWorkTicketEntity)) continue;
            // A null cleared-set gives Contains null, and `!= true` then keeps the lead. Only ids
            // in the set skip restoring the lead.
            PreserveMissingRootProperties(
                mobileWorkTicket,
                localWorkTicketEntity,
                mapper,
                preserveLeadReference: leadClearedWorkTicketSyncIds?.Contains(mobileWorkTicket.Id) != true);
            mobileWorkTicket.Contract ??= ToRefOnly<Contract, Contract_DTO>(localWorkTicketEntity.Contract, mapper);
            mobileWorkTicket.Category ??= ToRefOnly<SRCategory, SRCategory_DTO>(localWorkTicketEntity.Category, mapper);
            mobileWorkTicket.Location ??= ToRefOnly<Location, Location_MDTO>(localWorkTicketEntity.Location, mapper);
            mobileWorkTicket.PmRule ??= ToRefOnly<PMRule, PMRule_DTO>(localWorkTicketEntity.PmRule, mapper);
            mobileWorkTicket.State ??= ToRefOnly<WTState, WTState_DTO>(localWorkTicketEntity.State, mapper);
            mobileWorkTicket.Sr ??= ToRefOnly<SR, SR_DTO>(localWorkTicketEntity.Sr, mapper);
            // Case-level values fill whatever the local ticket could not supply.
            mobileWorkTicket.Contract ??= mobileCase.Contract;
            mobileWorkTicket.Category ??= mobileCase.Category;
            mobileWorkTicket.Location ??= mobileCase.Location;
            mobileWorkTicket.PmRule ??= mobileCase.PmRule;
            // When no Sr reference was found, one is built from the payload case's own Id.
            mobileWorkTicket.Sr ??= new SR_DTO { Id = mobileCase.Id, ReferenceOnly = true };
        }
    }

    /// <summary>
    /// Symptoms are trimmed first, then the roots are gathered and each root is walked. Because the
    /// visited set is shared across roots, an object reached from one root is not walked again from
    /// another.
    /// </summary>
    public static void NormalizeReferencedObjects(MobileListResult<SR_MDTO>? result)
    {
        if (IsBlank(result)) return;
        // Trimming nulls each symptom's Children and Parent, so the walk below does not descend
        // into the symptom catalog tree.
        UseReferenceOnlySymptoms(result!);

        // Identity comparison means two distinct objects with equal ids are tracked separately,
        // whatever Equals the DTOs define.
        var rootObjects = new HashSet<object>(ReferenceEqualityComparer.Instance);
        AddSrRefreshImportRoots(rootObjects, result!.Data);
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        // A root reached first from another root is still left unmarked, because the check uses
        // rootObjects and not the visit order.
        foreach (var root in rootObjects)
        {
            NormalizeObjectGraph(root, rootObjects, visited);
        }
    }

    /// <summary>
    /// A ticket is closed when any non-null logical state has a Kind in the closed set. A null
    /// ticket, a null State or null Logicals all count as not closed.
    /// </summary>
    private static bool IsClosed(WT_DTO? workTicket)
    {
        return workTicket?.State?.Logicals?.Any(it => it != null && WTLogicalState.ClosedWtLogicalStateTypes.Contains(it.Kind) == true) == true;
    }

    private static void UseReferenceOnlySymptoms(MobileListResult<SR_MDTO> result)
    {
        foreach (var mobileSr in result.Data.Where(it => it != null))
        {
            // The callback returns true for every value, and each Symptom_DTO the walker reaches
            // is reduced.
            DataModelWalker.Walk(mobileSr, (value, _) =>
            {
                if (value is Symptom_DTO symptom)
                {
                    KeepSymptomCatalogEntryAsReference(symptom);
                }

                return true;
            });
        }
    }

    /// <summary>
    /// Keeps the symptom's identity, which it does not touch here, and sets ReferenceOnly.
    /// Descriptive, audit, hierarchy and count fields are reset to null, false or zero.
    /// </summary>
    private static void KeepSymptomCatalogEntryAsReference(Symptom_DTO? symptom)
    {
        if (symptom == null) return;
        symptom.ReferenceOnly = true;
        symptom.Approved = null;
        symptom.ApprovedBy = null;
        symptom.Children = null;
        symptom.ChildrenCount = 0;
        symptom.ClassName = null;
        symptom.Colorize = false;
        symptom.Created = null;
        symptom.CreatedBy = null;
        symptom.Description = null;
        symptom.Disabled = false;
        symptom.DrawingsCount = 0;
        symptom.FullPathName = null;
        symptom.GroupLabel = false;
        symptom.LastModified = null;
        symptom.MaterializedPath = null;
        symptom.Matched = false;
        symptom.MatchingSeedsCount = 0;
        symptom.Minutes = null;
        symptom.Name = null;
        symptom.OccurrenceCount = null;
        symptom.Occurrences = null;
        symptom.Order = null;
        symptom.Parent = null;
        symptom.Severity = null;
        symptom.SortFullPathName = null;
        symptom.SortName = null;
        symptom.SrSymptoms = null;
        symptom.TotalSeedsCount = 0;
        symptom.TypeName = null;
        symptom.Updated = null;
        symptom.UpdatedBy = null;
        symptom.Uuid = null;
    }

    /// <summary>
    /// Depth-first recursion over the object graph. It marks every reached IModelId that is not a
    /// root as reference-only. Recursion depth follows the graph's nesting depth.
    /// </summary>
    [UnconditionalSuppressMessage("Trimming", "IL2072", Justification = "SR refresh normalization traverses known DTO graphs from the generated mobile client models; their public properties are required at runtime.")]
    private static void NormalizeObjectGraph(object? value, ISet<object> rootObjects, ISet<object> visited)
    {
        // A false result from Add means the object was already seen, which stops cycles and
        // repeated work.
        if (value == null || !visited.Add(value)) return;

        // Roots keep their full data because only non-root models are downgraded.
        if (value is IModelId modelId && !rootObjects.Contains(value))
        {
            modelId.ReferenceOnly = true;
        }

        foreach (var property in GetTraversableProperties(value.GetType()))
        {
            var propertyValue = property.GetValue(value);
            // A property declared as object may still hold a string. Strings are enumerable
            // character by character, so they must be skipped here.
            if (propertyValue == null || propertyValue is string) continue;

            // The collection object itself is not visited or marked; only its elements are.
            if (propertyValue is System.Collections.IEnumerable enumerable)
            {
                foreach (var child in enumerable)
                {
                    NormalizeObjectGraph(child, rootObjects, visited);
                }
            }
            else
            {
                NormalizeObjectGraph(propertyValue, rootObjects, visited);
            }
        }
    }

    /// <summary>
    /// Takes public, readable, non-indexed instance properties of reference type other than string.
    /// Value-type properties, including nullable ones, cannot hold model objects. Reflection runs
    /// on each call without caching.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetTraversableProperties(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties)] Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(it => it.CanRead && it.GetIndexParameters().Length == 0)
            .Where(it => it.PropertyType != typeof(string) && !it.PropertyType.IsValueType);
    }

    /// <summary>
    /// Skips a null sequence and null elements. The set absorbs duplicates.
    /// </summary>
    private static void AddRootObjects<T>(ISet<object> rootObjects, IEnumerable<T>? values)
        where T : class
    {
        if (values == null) return;
        foreach (var value in values)
        {
            if (value != null) rootObjects.Add(value);
        }
    }

    /// <summary>
    /// Nested labor counts as a root only when it is a full object, not reference-only, with a
    /// non-blank Uuid. Other labor is marked reference-only when the walk reaches it.
    /// </summary>
    private static bool HasAuthoritativeNestedBillableLaborData(BillableLabor_DTO? labor)
    {
        return labor != null && !labor.ReferenceOnly && !string.IsNullOrWhiteSpace(labor.Uuid);
    }

    /// <summary>
    /// Gathers the objects that must keep full data during import: SRs, their child lists, tickets,
    /// updates, activities and usage entries. The materialized arrays let each sequence be reused
    /// below without re-querying.
    /// </summary>
    private static void AddSrRefreshImportRoots(ISet<object> rootObjects, IEnumerable<SR_MDTO>? srs)
    {
        var mobileSrs = srs?.Where(it => it != null).ToArray();
        if (mobileSrs == null) return;

        var workTickets = mobileSrs
            .SelectMany(it => it.WorkTickets ?? new List<WT_DTO>())
            .ToArray();
        var immsUpdates = mobileSrs
            .SelectMany(it => it.AllUpdates ?? new List<ImmsEntityUpdate_DTO>())
            .ToArray();
        var srUpdates = mobileSrs
            .SelectMany(it => it.Updates ?? new List<SRUpdate_DTO>())
            .ToArray();
        // Ticket updates come from AllUpdates on WT_MDTO instances, plus Records from every
        // ticket.
        var workTicketUpdates = workTickets
            .OfType<WT_MDTO>()
            .SelectMany(it => it.AllUpdates ?? new List<WTUpdate_DTO>())
            .Concat(workTickets.SelectMany(it => it?.Records ?? new List<WTUpdate_DTO>()))
            .ToArray();
        // All three update sources are combined so that activities, labor, materials and
        // miscellaneous usages are collected from each of them.
        var updates = immsUpdates.Concat(srUpdates).Concat(workTicketUpdates).ToArray();
        var activities = workTickets
            .SelectMany(it => it?.Activities ?? new List<Activity_DTO>())
            .Concat(updates.SelectMany(it => it?.Activities ?? new List<Activity_DTO>()))
            .ToArray();

        AddRootObjects(rootObjects, mobileSrs);
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.Assigned ?? new List<SRAssignee_DTO>()));
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.CustomFieldValues ?? new List<EavValue_DTO>()));
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.Symptoms ?? new List<SRSymptom_DTO>()));
        // Only the symptoms become roots; the device issue objects themselves can be marked
        // reference-only.
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.Devices ?? new List<DeviceIssue_DTO>()).SelectMany(it => it?.Symptoms ?? new List<SRSymptom_DTO>()));
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.InitialSymptoms ?? new List<SRInitialSymptom_DTO>()));
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.InitialDeviceIssues ?? new List<InitialDeviceIssue_DTO>()).SelectMany(it => it?.Symptoms ?? new List<SRInitialSymptom_DTO>()));
        AddRootObjects(rootObjects, workTickets);
        AddRootObjects(rootObjects, workTickets.SelectMany(it => it?.Assigned ?? new List<WTAssignee_DTO>()));
        AddRootObjects(rootObjects, workTicketUpdates);
        // The chain goes from a ticket's device link to its DeviceIssue and then to the symptoms.
        // Null links along the way are carried forward and contribute nothing.
        AddRootObjects(rootObjects, workTickets.SelectMany(it => it?.Devices ?? new List<WTDeviceIssue_DTO>()).Select(it => it?.DeviceIssue).SelectMany(it => it?.Symptoms ?? new List<SRSymptom_DTO>()));
        AddRootObjects(rootObjects, immsUpdates);
        AddRootObjects(rootObjects, immsUpdates.OfType<SRUpdate_DTO>().SelectMany(it => it.Assigned ?? new List<SRUpdateAssignee_DTO>()));
        AddRootObjects(rootObjects, srUpdates);
        AddRootObjects(rootObjects, srUpdates.SelectMany(it => it?.Assigned ?? new List<SRUpdateAssignee_DTO>()));
        AddRootObjects(rootObjects, activities);
        AddRootObjects(rootObjects, activities.Select(it => it?.BillableLabor).Where(HasAuthoritativeNestedBillableLaborData));
        AddRootObjects(rootObjects, updates.SelectMany(it => it?.BillableLaborEntries ?? new List<BillableLabor_DTO>()));
        AddRootObjects(rootObjects, updates.SelectMany(it => it?.MaterialUsages ?? new List<MaterialUsage_DTO>()));
        AddRootObjects(rootObjects, updates.SelectMany(it => it?.MiscellaneousUsages ?? new List<MiscellaneousUsage_DTO>()));
        AddRootObjects(rootObjects, mobileSrs.SelectMany(it => it.FormTasks ?? new List<SRFormTask_DTO>()));
    }

    /// <summary>
    /// Returns null for a null entity or a non-positive SyncId. Otherwise it maps the entity and
    /// passes the DTO through ToRefOnly(true). A null mapper throws before any check.
    /// </summary>
    private static TDto? ToRefOnly<TEntity, TDto>(TEntity? entity, Data.DataMapper mapper)
        where TEntity : Data.DataEntity
        where TDto : class, IModelId, new()
    {
        ArgumentNullException.ThrowIfNull(mapper);
        if (entity?.SyncId is not > 0) return null;
        return mapper.Map<TDto>(entity!).ToRefOnly(true);
    }

    /// <summary>
    /// Strings are filled only when blank or whitespace, nullable values by null-coalescing, costs
    /// by MergeMissingMappedValue, and references by MergeMissingMappedReference.
    /// </summary>
    private static void PreserveMissingRootProperties(SR_MDTO target, SR source, Data.DataMapper mapper)
    {
        if (target == null || source == null || mapper == null) return;

        target.Number = MergeMissingString(target.Number, source.Number);
        target.Name = MergeMissingString(target.Name, source.Name);
        target.Description = MergeMissingString(target.Description, source.Description);
        target.ExternalNumber = MergeMissingString(target.ExternalNumber, source.ExternalNumber);
        target.LastUpdateComment = MergeMissingString(target.LastUpdateComment, source.LastUpdateComment);
        target.ReportedOn ??= source.ReportedOn;
        target.ActualStart ??= source.ActualStart;
        target.Closed ??= source.Closed;
        target.Created ??= source.Created;
        target.DueDate ??= source.DueDate;
        target.LastModified ??= source.LastModified;
        target.LastStateChange ??= source.LastStateChange;
        target.LastTaskCompleted ??= source.LastTaskCompleted;
        target.OccurrenceDate ??= source.OccurrenceDate;
        target.PlannedStart ??= source.PlannedStart;
        target.Updated ??= source.Updated;

        target.EstimatedCost = MergeMissingMappedValue(target.EstimatedCost, source.EstimatedCost, mapper.Map<Price_DTO>);
        target.InitialEstimatedCost = MergeMissingMappedValue(target.InitialEstimatedCost, source.InitialEstimatedCost, mapper.Map<Price_DTO>);
        target.CreatedBy = MergeMissingMappedReference(target.CreatedBy, source.CreatedBy, mapper.Map<User_DTO>);
        target.Location = MergeMissingMappedReference(target.Location, source.Location, mapper.Map<Location_DTO>);
        target.Priority = MergeMissingMappedReference(target.Priority, source.Priority, mapper.Map<Priority_DTO>);
        target.Contract = MergeMissingMappedReference(target.Contract, source.Contract, mapper.Map<Contract_DTO>);
        target.Category = MergeMissingMappedReference(target.Category, source.Category, mapper.Map<SRCategory_DTO>);
        target.State = MergeMissingMappedReference(target.State, source.State, mapper.Map<SRState_DTO>);
        target.PmRule = MergeMissingMappedReference(target.PmRule, source.PmRule, mapper.Map<PMRule_DTO>);
        target.Device = MergeMissingMappedReference(target.Device, source.Device, mapper.Map<Device_DTO>);
        target.JobNumber = MergeMissingMappedReference(target.JobNumber, source.JobNumber, mapper.Map<JobNumber_DTO>);
        target.TransferredFrom = MergeMissingMappedReference(target.TransferredFrom, source.TransferredFrom, mapper.Map<SR_DTO>);
        target.UpdatedBy = MergeMissingMappedReference(target.UpdatedBy, source.UpdatedBy, mapper.Map<User_DTO>);
    }

    /// <summary>
    /// Same fill-only merge for a work ticket. The lead reference can be left out of the merge.
    /// </summary>
    private static void PreserveMissingRootProperties(WT_DTO target, WT source, Data.DataMapper mapper, bool preserveLeadReference = true)
    {
        if (target == null || source == null || mapper == null) return;

        target.Number = MergeMissingString(target.Number, source.Number);
        target.Name = MergeMissingString(target.Name, source.Name);
        target.Description = MergeMissingString(target.Description, source.Description);
        target.Requester = MergeMissingString(target.Requester, source.Requester);
        target.RequesterContact = MergeMissingString(target.RequesterContact, source.RequesterContact);
        target.UpdateNotes = MergeMissingString(target.UpdateNotes, source.UpdateNotes);
        target.Closed ??= source.Closed;
        target.Color ??= source.Color;
        target.Created ??= source.Created;
        target.Due ??= source.Due;
        target.Estimated ??= source.Estimated;
        target.EstimatedEndDate ??= source.EstimatedEndDate;
        target.LastModified ??= source.LastModified;
        target.OnScene ??= source.OnScene;
        target.Scheduled ??= source.Scheduled;
        target.Updated ??= source.Updated;
        target.Warn ??= source.Warn;

        target.Category = MergeMissingMappedReference(target.Category, source.Category, mapper.Map<SRCategory_DTO>);
        target.Contract = MergeMissingMappedReference(target.Contract, source.Contract, mapper.Map<Contract_DTO>);
        target.CreatedBy = MergeMissingMappedReference(target.CreatedBy, source.CreatedBy, mapper.Map<User_DTO>);
        target.LastStateUpdate = MergeMissingMappedReference(target.LastStateUpdate, source.LastStateUpdate, mapper.Map<WTStateUpdateRecord_DTO>);
        target.LastUpdate = MergeMissingMappedReference(target.LastUpdate, source.LastUpdate, mapper.Map<WTUpdate_DTO>);
        // When the lead is skipped, a lead absent from the payload is not restored from the local
        // copy.
        if (preserveLeadReference)
        {
            target.Lead = MergeMissingMappedReference(target.Lead, source.Lead, mapper.Map<User_DTO>);
        }
        target.Location = MergeMissingMappedReference(target.Location, source.Location, mapper.Map<Location_DTO>);
        target.PmRule = MergeMissingMappedReference(target.PmRule, source.PmRule, mapper.Map<PMRule_DTO>);
        target.Priority = MergeMissingMappedReference(target.Priority, source.Priority, mapper.Map<Priority_DTO>);
        target.Sr = MergeMissingMappedReference(target.Sr, source.Sr, mapper.Map<SR_DTO>);
        target.State = MergeMissingMappedReference(target.State, source.State, mapper.Map<WTState_DTO>);
        target.UpdatedBy = MergeMissingMappedReference(target.UpdatedBy, source.UpdatedBy, mapper.Map<User_DTO>);
    }

    /// <summary>
    /// Current "  " with source "A-12" gives "A-12". Current "" with source null stays "".
    /// </summary>
    private static string? MergeMissingString(string? currentValue, string? sourceValue)
    {
        return IsMissingMergeValue(currentValue) && !IsMissingMergeValue(sourceValue) ? sourceValue : currentValue;
    }

    /// <summary>
    /// Maps only when the current value is null and a source exists. Unlike references, no Id check
    /// applies.
    /// </summary>
    private static TDto? MergeMissingMappedValue<TSource, TDto>(TDto? currentValue, TSource? sourceValue, Func<TSource, TDto> map)
        where TSource : class
        where TDto : class
    {
        if (currentValue != null || sourceValue == null || map == null) return currentValue;
        return map(sourceValue);
    }

    /// <summary>
    /// The source is mapped before any decision. Current Id 0 with source Id 9 returns the source.
    /// Current Id 9 with a blank name and source Id 9 named "Pump" keeps current and gives it the
    /// name. Current Id 4 with source Id 9 keeps current unchanged.
    /// </summary>
    private static TDto? MergeMissingMappedReference<TSource, TDto>(TDto? currentValue, TSource? sourceValue, Func<TSource, TDto> map)
        where TSource : class
        where TDto : class, IModelId
    {
        if (sourceValue == null || map == null) return currentValue;
        var sourceDto = map(sourceValue);
        if (IsMissingMergeValue(currentValue))
        {
            return IsMissingMergeValue(sourceDto) ? currentValue : sourceDto;
        }
        if (!IsMissingMergeValue(sourceDto) && currentValue!.Id > 0 && currentValue.Id == sourceDto.Id)
        {
            MergeMissingReferenceMetadata(currentValue, sourceDto);
        }
        return currentValue;
    }

    /// <summary>
    /// Copies Name, Description, Number and Color only where both objects implement the interface,
    /// the target's value is blank or null, and the source's value is not.
    /// </summary>
    private static void MergeMissingReferenceMetadata<TDto>(TDto target, TDto source)
        where TDto : class, IModelId
    {
        if (target == null || source == null) return;
        if (target is INamed targetNamed && source is INamed sourceNamed && string.IsNullOrWhiteSpace(targetNamed.Name) && !string.IsNullOrWhiteSpace(sourceNamed.Name))
        {
            targetNamed.Name = sourceNamed.Name;
        }
        if (target is IDescribed targetDescribed && source is IDescribed sourceDescribed && string.IsNullOrWhiteSpace(targetDescribed.Description) && !string.IsNullOrWhiteSpace(sourceDescribed.Description))
        {
            targetDescribed.Description = sourceDescribed.Description;
        }
        if (target is INumbered targetNumbered && source is INumbered sourceNumbered && string.IsNullOrWhiteSpace(targetNumbered.Number) && !string.IsNullOrWhiteSpace(sourceNumbered.Number))
        {
            targetNumbered.Number = sourceNumbered.Number;
        }
        if (target is IColored targetColored && source is IColored sourceColored && targetColored.Color == null && sourceColored.Color != null)
        {
            targetColored.Color = sourceColored.Color;
        }
    }

    /// <summary>
    /// A value counts as missing when it is null, a whitespace string, or an IModelId with Id of
    /// zero or less. Any other object counts as present.
    /// </summary>
    private static bool IsMissingMergeValue(object? value)
    {
        return value switch
        {
            null => true,
            string text => string.IsNullOrWhiteSpace(text),
            IModelId id => id.Id <= 0,
            _ => false,
        };
    }

    /// <summary>
    /// Compares by identity, and hashes with RuntimeHelpers.GetHashCode, which ignores any
    /// GetHashCode override.
    /// </summary>
    private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
    {
        internal static ReferenceEqualityComparer Instance { get; } = new();

        bool IEqualityComparer<object>.Equals(object? x, object? y)
        {
            return ReferenceEquals(x, y);
        }

        int IEqualityComparer<object>.GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
