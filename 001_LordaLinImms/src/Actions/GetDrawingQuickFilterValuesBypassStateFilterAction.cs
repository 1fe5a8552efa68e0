/*
 * Decides whether a quick filter's values can bypass the state filter by checking whether any
 * attribute value maps to devices spread across more than one state or checklist. Execute loads
 * the filter's attribute, then groups the matching device attribute rows by value, keeping only
 * devices in DeviceIds. It splits FilterStatusModels into plain states and checklists and tests
 * each value group against both. Early exits return false when there are no state models, no
 * queryable or no matching devices.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Gets the Quick Filter bypass state against filters.
/// </summary>
public class GetDrawingQuickFilterValuesBypassStateFilterAction : DeviceListAction, IDataAction<bool>
{
    #region Constants and Fields

    private const string TypeName = nameof(GetDrawingQuickFilterValuesBypassStateFilterAction);

    private readonly ILogger logger = Logging.GetLogger<GetDrawingQuickFilterValuesBypassStateFilterAction>();

    #endregion

    #region Properties

    /// <summary>
    /// Gets the quick filter.
    /// </summary>
    public QuickFilterModel QuickFilter { get; init; }

    /// <summary>
    /// Gets or sets the quick filter state models.
    /// </summary>
    public List<QuickFilterStateModel> FilterStatusModels { get; set; } = new List<QuickFilterStateModel>();

    #endregion

    #region Methods

    /// <summary>
    /// Executes the action.
    /// </summary>
    /// <param name="dc">The <see cref="DataContext"/>.</param>
    /// <param name="ct">A <see cref="CancellationToken"/> used to cancel actions.</param>
    /// <returns>True if the quick filter values can bypass the state filter; otherwise, false.</returns>
    public async Task<bool> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ct.ThrowIfCancellationRequested();

        // The timestamp feeds the elapsed time logged on the completion paths.
        var startingTimestamp = Stopwatch.GetTimestamp();
        this.logger.LogInformation("Executing {TypeName}...", TypeName);

        // With no state models there is nothing to compare against, so bypass is refused.
        if (this.FilterStatusModels.Count == 0)
        {
            this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startingTimestamp));
            return false;
        }
        
        // FirstAsync throws if no attribute has the quick filter's id, so a missing attribute
        // surfaces as an exception, not as false.
        var filterAttribute = await dc.Set<EavAttribute>()
            .FirstAsync(it => it.Id == this.QuickFilter.AttributeId, ct)
            .ConfigureAwait(false);

        // The helper picks the source for the attribute's datatype; a null result means no source
        // applies, and false is returned.
        var deviceAttributeQueryable = GetDeviceAttributeQueryableFromDatatype(dc, filterAttribute);
        if (deviceAttributeQueryable is null)
        {
            return false;
        }

        // Rows with a null value or no device are dropped before grouping, so every group pairs a
        // concrete value with the devices that hold it.
        var filterDeviceAttributeGroupings = await deviceAttributeQueryable
            .Where(it => it.AttributeId == (long?) this.QuickFilter.AttributeId
                         && it.DeviceId.HasValue
                         && this.DeviceIds.Contains(it.DeviceId.Value)
                         && it.Value != null)
            .GroupBy(it => it.Value)
            .Select(it => new
            {
                CustomFieldValue = it.Key,
                DeviceIds = it.Select(d => d.DeviceId.Value).ToList()
            })
            .ToListAsync(ct)
            .ConfigureAwait(false);
        
        // This set is only used to detect that no device matched any value.
        var filterDeviceIds = filterDeviceAttributeGroupings
            .SelectMany(it => it.DeviceIds)
            .ToHashSet();

        if (filterDeviceIds.Count == 0)
        {
            return false;
        }
        
        // Models with TaskTemplateId 0 are treated as plain states; the rest are checklists keyed
        // by template.
        var dedicatedStates = this.FilterStatusModels
                                  .Where(it => it.TaskTemplateId == 0)
                                  .ToDictionary(
                                      state => state, 
                                      state => state.DeviceIds.ToHashSet());

        var dedicatedChecklists = this.FilterStatusModels
                                      .Where(it => it.TaskTemplateId != 0)
                                      .ToDictionary(
                                          template => template,
                                          template => template.DeviceIds.ToHashSet());

        // These flags skip the overlap queries when a category has no models.
        var hasStates = dedicatedStates.Count > 0;
        var hasChecklists = dedicatedChecklists.Count > 0;
        
        var hasSharedDevices = false;

        // Example: value A held by devices {1,2}; a state with StateId 5 holds {1} and one with
        // StateId 7 holds {2}. Two distinct ids overlap the group, so devices are shared. If both
        // had StateId 5, the count is 1 and the loop continues.
        foreach (var cfDeviceIdSet in filterDeviceAttributeGroupings.Select(cf => cf.DeviceIds.ToHashSet()))
        {
            // if it has queried Quick Filter State
            if (hasStates && dedicatedStates
                             .Where(kvp =>
                                        kvp.Value.Overlaps(cfDeviceIdSet))
                             .Select(kvp =>
                                         kvp.Key.StateId)
                             .Distinct()
                             .Count() > 1)
            {
                // then it has devices assigned to multiple quick filter states
                hasSharedDevices = true;
                // One shared group is enough to refuse bypass, so the remaining groups are not
                // checked.
                break;
            }

            // if it has queried Quick Filter Checklist
            if (hasChecklists
                && dedicatedChecklists
                    .Where(kvp => kvp
                                  .Value.Overlaps(cfDeviceIdSet))
                    .Select(kvp => kvp.Key.TaskTemplateId).Distinct().Count() > 1)
            {
                // then it has devices assigned to multiple quick filter checklists
                hasSharedDevices = true;
                break;
            }
        }

        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startingTimestamp));
        // Bypass is allowed only when no value group spans more than one state or checklist.
        return !hasSharedDevices;
    }

    #endregion
}
