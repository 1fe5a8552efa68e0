/*
 * Maps device issues loaded from the database into list rows for device cases. A query is first
 * widened with the includes that the mapping reads, then each loaded issue is mapped using
 * caller-supplied instance settings and an open flag. Without those includes the navigations stay
 * null and the mapping falls back to zero, empty or placeholder values.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public static class DeviceIssueExtensions
{
    public static IQueryable<DeviceIssue> AddRequiredIncludes(this IQueryable<DeviceIssue> queryable)
    {
        // Each new Include of Sr restarts the path, so separate ThenInclude branches can load the
        // state's logicals, the category and the service request's symptoms. The issue's own
        // symptoms are loaded last.
        return queryable
            .Include(it => it.Sr!)
            .ThenInclude(it => it.State!)
            .ThenInclude(it => it.Logicals)
            .Include(it => it.Sr!)
            .ThenInclude(it => it.Category)
            .Include(it => it.Sr!)
            .ThenInclude(it => it.Symptoms!)
            .ThenInclude(it => it.Symptom)
            .Include(it => it.Symptoms!)
            .ThenInclude(it => it.Symptom);
    }

    public static DeviceCaseListModel ToDeviceCaseListModel(this DeviceIssue deviceIssue, InstanceSetting instanceSetting, bool isOpen)
    {
        SR? serviceRequest = deviceIssue.Sr;
        CaseCategoryIconState iconState = CaseCategoryIconStateFactory.FromOpenState(serviceRequest?.Category, instanceSetting, isOpen);
        string? categoryName = serviceRequest?.Category?.Name;
        string? issueType = ResolveIssueType(deviceIssue);
        string? summary = serviceRequest?.Name;

        // With no service request, Id becomes 0, the category shows the N/A resource and both
        // colors default to 0.
        DeviceCaseListModel model = new()
        {
            Id = serviceRequest?.Id ?? 0,
            CategoryName = categoryName ?? AppResources.NSlashA,
            Symptoms = issueType ?? string.Empty,
            ReportedOn = serviceRequest?.Created?.ToString(AppConstants.DateFormat),
            Summary = summary,
            IsOpen = isOpen,
            DueDate = serviceRequest?.DueDate,
            Created = serviceRequest?.Created,
            Updated = serviceRequest?.Updated,
            Closed = serviceRequest?.Closed,
            StateColor = serviceRequest?.State?.Color ?? 0,
            PriorityColor = serviceRequest?.PriorityColor ?? 0,
            CategoryType = serviceRequest?.Category?.Type,
            IsLotoCase = iconState.IsLotoCase,
            IsLotoLocked = iconState.IsLotoLocked,
            CategoryIconKind = iconState.CategoryIconKind
        };

        // The compact card gets the raw category name and issue type, so it sees null where the
        // list row shows a placeholder.
        CaseCompactCardInput compactInput = new()
        {
            CategoryName = categoryName,
            IssueType = issueType,
            Summary = summary,
            IsOpen = isOpen,
            DueDate = serviceRequest?.DueDate,
            Created = serviceRequest?.Created,
            Updated = serviceRequest?.Updated,
            Closed = serviceRequest?.Closed
        };

        model.CompactCard = CaseCompactCardFormatter.Create(compactInput);

        return model;
    }

    private static string? ResolveIssueType(DeviceIssue deviceIssue)
    {
        // Symptoms on the issue itself take priority, and blank names and duplicates are dropped:
        // Leak, Leak, Noise gives "Leak, Noise".
        string[]? issueSymptoms = deviceIssue.Symptoms?
            .Select(it => it.Symptom?.Name)
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Distinct()
            .ToArray();

        if ((issueSymptoms?.Length ?? 0) > 0)
        {
            return string.Join(", ", issueSymptoms!);
        }

        // This fallback runs only when the issue has no usable symptoms. It reads service-request
        // symptoms that are not linked to any device issue, which keeps other issues' symptoms
        // out.
        string[]? fallback = deviceIssue.Sr?.Symptoms?
            .Where(it => !it.DeviceIssueId.HasValue)
            .Select(it => it.Symptom?.Name)
            .Where(it => !string.IsNullOrWhiteSpace(it))
            .Distinct()
            .ToArray();

        string[] resolved = fallback ?? [];
        // Returns null rather than an empty string when no symptom is found.
        return resolved.Length == 0 ? null : string.Join(", ", resolved);
    }
}
