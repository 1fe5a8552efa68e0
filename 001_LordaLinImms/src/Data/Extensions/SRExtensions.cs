/*
 * Extension methods for SR cases in two groups. Query-shaping methods add Entity Framework Core
 * eager loading for a list, detail, update or export view, the last state change, or custom field
 * values; they return the IQueryable, so calls can be chained before the query runs. In-memory
 * helpers compute task progress, a units-complete string and whether a work ticket may be created,
 * and project a case into a TaskCaseListModel. These helpers read navigation properties directly,
 * so their results reflect only what the query loaded.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Extensions
{
    public static class SRExtensions
    {
        /// <summary>
        /// Loads what a list row shows: symptom names for devices and for the case, device type and
        /// path, location, contract calendar, state logicals, priority and category behaviors.
        /// Devices is included three times with different ThenInclude chains; EF Core merges
        /// repeated include paths, so each chain adds its own branch.
        /// </summary>
        public static IQueryable<SR> GetDetailsForList(
            this IQueryable<SR> query) =>
            query
                .Include(it => it.Devices)
                    .ThenInclude<SR, DeviceIssue, ICollection<SRSymptom>>(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.CreatedFromTask)
                .Include(it => it.CreatedFromField)
                .Include(it => it.DrawingPin)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Device)
                    .ThenInclude(it => it.Type)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Device)
                    .ThenInclude(it => it.MaterializedPath)
                .Include(it => it.Location)
                .Include(it => it.Contract)
                    .ThenInclude(it => it.Calendar)
                .Include(it => it.State)
                    .ThenInclude(it => it.Logicals)
                .Include(it => it.Priority)
                .Include(it => it.Category.DefaultBehaviors);


        /// <summary>
        /// Loads the fuller graph for a single case, adding work tickets, form task templates,
        /// tasks, assignees with users, costs, notification subscribers, and the drawing with its
        /// file metadata. The dotted path on the last line loads Category together with its
        /// DefaultBehaviors.
        /// </summary>
        public static IQueryable<SR> GetDetails(
            this IQueryable<SR> query) =>
            query
                .Include(it => it.WorkTickets)
                .Include(it => it.FormTasks)
                    .ThenInclude(it => it.TaskTemplate)
                .Include(it => it.JobNumber)
                .Include(it => it.Tasks)
                .Include(it => it.SourceRule)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.Assigned)
                    .ThenInclude(it => it.User)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Device)
                    .ThenInclude(it => it.MaterializedPath)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.ResolveBefore)
                .Include(it => it.EstimatedCost)
                .Include(it => it.InitialEstimatedCost)
                .Include(it => it.PersonNotificationSubscribers)
                    .ThenInclude(it => it.Person)
                .Include(it => it.DrawingPin)
                    .ThenInclude(it => it.Drawing)
                    .ThenInclude(it => it.FileMetaData)
                .Include(it => it.Budget)
                .Include(it => it.Cause)
                .Include(it => it.Resolution)
                .Include(it => it.Location)
                .Include(it => it.Contract)
                    .ThenInclude(it => it.Calendar)
                .Include(it => it.CreatedBy)
                .Include(it => it.State)
                    .ThenInclude(it => it.Logicals)
                .Include(it => it.Priority)
                .Include(it => it.Category.DefaultBehaviors);

        /// <summary>
        /// Loads what an update reads or changes, including PmRule, the last updates and UpdatedBy.
        /// Symptoms are loaded twice, once for the symptom itself and once through DeviceIssue to
        /// its Device. This lets case-level symptoms be matched to the device they belong to.
        /// </summary>
        public static IQueryable<SR> GetDetailsForUpdate(
            this IQueryable<SR> query) =>
            query
                .Include(it => it.PmRule)
                .Include(it => it.Budget)
                .Include(it => it.EstimatedCost)
                .Include(it => it.InitialEstimatedCost)
                .Include(it => it.DrawingPin)
                    .ThenInclude(it => it.Drawing)
                .Include(it => it.Resolution)
                .Include(it => it.Cause)
                .Include(it => it.LastStateUpdate)
                .Include(it => it.LastUpdate)
                .Include(it => it.State)
                .Include(it => it.UpdatedBy)
                .Include(it => it.CreatedBy)
                .Include(it => it.Priority)
                .Include(it => it.Category)
                .Include(it => it.Contract)
                .Include(it => it.PersonNotificationSubscribers)
                    .ThenInclude(it => it.Person)
                .Include(it => it.Location)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Device)
                .Include(it => it.Devices)
                    .ThenInclude(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.Symptoms)
                    .ThenInclude(it => it.Symptom)
                .Include(it => it.Symptoms)
                    .ThenInclude(it => it.DeviceIssue.Device)
                .Include(it => it.Assigned)
                    .ThenInclude(it => it.User);

        /// <summary>
        /// Loads only the contract with its customer, the creator and the assigned users for
        /// export.
        /// </summary>
        public static IQueryable<SR> GetDetailsForExport(
            this IQueryable<SR> query) =>
            query
                .Include(it => it.Contract)
                .ThenInclude(it => it.Customer)
                .Include(it => it.CreatedBy)
                .Include(it => it.Assigned)
                .ThenInclude(it => it.User);

        /// <summary>
        /// Loads the last state update's transition target and reason. Because it returns the same
        /// IQueryable, it can be chained after any of the detail methods.
        /// </summary>
        public static IQueryable<SR> GetLastStateUpdate(this IQueryable<SR> query) =>
            query
                .Include(it => it.LastStateUpdate)
                .ThenInclude(it => it.Transition)
                .ThenInclude(it => it.Target)
                .Include(it => it.LastStateUpdate)
                .ThenInclude(it => it.Reason);

        /// <summary>
        /// Adds the typed custom field collections. Choice and file fields also load their Value
        /// navigation.
        /// </summary>
        public static IQueryable<SR> GetCustomFieldValues(this IQueryable<SR> query, bool includeFileValues = true)
        {
            query = query
                .Include(it => it.ChoiceFields)
                .ThenInclude(it => it.Value)
                .Include(it => it.DoubleFields)
                .Include(it => it.LongFields)
                .Include(it => it.StringFields)
                .Include(it => it.TimeFields);

            // When includeFileValues is false, FileFields is not loaded at all, not just their
            // values.
            if (includeFileValues)
            {
                query = query
                    .Include(it => it.FileFields)
                    .ThenInclude(it => it.Value);
            }

            return query;
        }

        /// <summary>
        /// Returns (completed, total) task counts, or null when Category is null, its type is
        /// neither Pm nor Task, or the case has no matching tasks. The two types count completion
        /// differently; see the private helpers below.
        /// </summary>
        public static (int, int)? ResolveTasksProgress(this SR @case) =>
            @case.Category?.Type switch
            {
                MaintenanceCategoryType.Pm => ResolvePmTasksProgress(@case),
                MaintenanceCategoryType.Task => ResolveDeviceTasksProgress(@case),
                _ => null
            };

        /// <summary>
        /// Returns an empty string, not null, when the case has no Task category or no device
        /// tasks. Null unit estimates count as 0. Example: estimates 2, 3.5 and null with only the
        /// first completed give estimated 5.5 and completed 2. The 0.## format prints these as "2"
        /// and "5.5".
        /// </summary>
        public static string? ResolveUnitsCompleteString(this SR sr)
        {
            var category = sr.Category;
            // A null Category also returns here, since null is not equal to Task.
            if (category?.Type != MaintenanceCategoryType.Task) return string.Empty;
            var tasks = sr.Tasks.OfType<DeviceTask>().ToList();
            if (!tasks.Any()) return string.Empty;
            var estimated = tasks.Sum(task => task.UnitsEstimate ?? 0);
            var completed = tasks.Where(it => it.IsCompleted).Sum(task => task.UnitsEstimate ?? 0);
            return $"{completed:0.##} {AppResources.OfLowercase} {estimated:0.##} {AppResources.CompleteLowercase} ({ConversionUtils.CompletionPercentage(estimated, completed)})";
        }

        /// <summary>
        /// True only when the state allows work ticket creation, the case has a contract, and the
        /// category links that contract to a machine with a default initial state.
        /// </summary>
        public static bool CanCreateWorkTicket(this SR @case)
        {
            var state = @case.State;

            if (state is not null && state.AllowsWorkTicketCreation && @case.Contract != null)
            {
                // Category is dereferenced without a null check, so Category.WtMachines must be
                // loaded. Contracts are matched by id, as the links may be loaded apart from the case.
                var contractToMachineLink = @case.Category.WtMachines.FirstOrDefault(it => it.ContractId == @case.ContractId);
                // A missing link or machine yields false rather than throwing.
                return contractToMachineLink?.Machine?.DefaultInitialState != null;
            }

            return false;
        }

        /// <summary>
        /// isRelated defaults to true. The same category name, issue type and dates feed both the
        /// model and its compact card, so the two stay consistent.
        /// </summary>
        public static TaskCaseListModel ToTaskCaseListModel(this SR @case, bool isOpen, bool isRelated = true, InstanceSetting? instanceSetting = null)
        {
            // The icon state supplies the LOTO flags and icon kind for the model. Category may be
            // null here, unlike the property reads that follow it.
            var iconState = CaseCategoryIconStateFactory.FromOpenState(@case.Category, instanceSetting, isOpen);
            var categoryName = @case.Category?.Name;
            var issueType = ResolveIssueType(@case);
            var summary = @case.Name;

            return new TaskCaseListModel
            {
                Id = @case.Id,
                SyncId = @case.SyncId,
                CategoryType = @case.Category?.Type,
                CategoryName = categoryName,
                IssueType = issueType,
                IsLotoCase = iconState.IsLotoCase,
                IsLotoLocked = iconState.IsLotoLocked,
                CategoryIconKind = iconState.CategoryIconKind,
                CreatedFromField = @case.CreatedFromField,
                Summary = summary,
                State = @case.State,
                IsOpen = isOpen,
                DueDate = @case.DueDate,
                Created = @case.Created,
                Updated = @case.Updated,
                Closed = @case.Closed,
                PriorityColor = @case.Priority?.Color ?? @case.PriorityColor,
                IsRelated = isRelated,
                CompactCard = CaseCompactCardFormatter.Create(new CaseCompactCardInput
                {
                    CategoryName = categoryName,
                    IssueType = issueType,
                    Summary = summary,
                    IsOpen = isOpen,
                    DueDate = @case.DueDate,
                    Created = @case.Created,
                    Updated = @case.Updated,
                    Closed = @case.Closed
                }, null)
            };
        }

        /// <summary>
        /// Counts only tasks whose Status is Completed. Example: four device tasks with one
        /// Completed give (1, 4). A null or empty Tasks collection gives null rather than (0, 0).
        /// </summary>
        private static (int, int)? ResolveDeviceTasksProgress(SR @case)
        {
            var tasks = @case.Tasks?.OfType<DeviceTask>().ToList();
            if (tasks == null || tasks.Count == 0) return null;
            return (tasks.Count(it => it.Status == TaskStatus.Completed), tasks.Count);
        }

        private static (int, int)? ResolvePmTasksProgress(SR @case)
        {
            var tasks = @case.Tasks?.OfType<PMTask>().ToList();
            if (tasks == null || tasks.Count == 0) return null;
            // Counts every status other than Open or InProgress as done. Example: statuses Open,
            // InProgress and Completed give (1, 3).
            return (tasks.Count(it => it.Status is not (TaskStatus.Open or TaskStatus.InProgress)), tasks.Count);
        }

        /// <summary>
        /// Builds a comma-separated list of symptom names. Names are taken from enabled device
        /// issues first. Blank names are dropped and duplicates removed with default string
        /// equality, so "Leak" and "leak" both remain. Example: device A with Leak and Noise and
        /// device B with Leak give "Leak, Noise".
        /// </summary>
        private static string? ResolveIssueType(SR @case)
        {
            var issueTypes = @case.Devices?
                .Where(it => it is { Disabled: false, Symptoms: not null })
                .SelectMany(it => it.Symptoms!)
                .Select(it => it.Symptom?.Name)
                .Where(it => !string.IsNullOrWhiteSpace(it))
                .Distinct()
                .ToArray() ?? Array.Empty<string?>();

            if (issueTypes.Length > 0)
                return string.Join(", ", issueTypes);

            // Used only when no device symptom names were found. Considers case symptoms not tied
            // to a device issue, with the same filtering as above.
            var legacyIssueTypes = @case.Symptoms?
                .Where(it => it.DeviceIssueId is null)
                .Select(it => it.Symptom?.Name)
                .Where(it => !string.IsNullOrWhiteSpace(it))
                .Distinct()
                .ToArray() ?? Array.Empty<string?>();

            // Returns null when neither source has names, so the list model's IssueType is null
            // rather than empty.
            return legacyIssueTypes.Length == 0 ? null : string.Join(", ", legacyIssueTypes);
        }
    }
}
