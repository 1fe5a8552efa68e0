/*
 * Resolves what a case's device list view needs. It loads the case with its category's default
 * behaviors and its device links, then decides whether the Device field is visible. It also
 * collects the IDs of the devices the case still has enabled. A shared Missing value stands in
 * when no case has the ID.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Resolve case device list details.
/// </summary>
public sealed class GetCaseDeviceListContextAction(long caseId) : IDataAction<CaseDeviceListContext>
{
  private readonly long caseId = caseId;

  public async Task<CaseDeviceListContext> Execute(DataContext dc, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(dc);

    // The includes load the data that GetSRCategoryStateFieldBehaviors and the disabled filter
    // below read.
    var entity = await dc.Set<SR>()
        .Include(it => it.Category!.DefaultBehaviors)
        .Include(it => it.Devices)
            .ThenInclude(it => it.Device)
        .AsNoTrackingWithIdentityResolution()
        .FirstOrDefaultAsync(it => it.Id == caseId, ct)
        .ConfigureAwait(false);

    // When no case matches, the static Missing instance is returned instead of null.
    if (entity == null)
    {
      return CaseDeviceListContext.Missing;
    }

    var isDeviceFieldVisible = SRFieldBehaviorUtils.IsVisibleBehavior(
      new Models.SRFieldBehaviorListModel(
        entity.Category,
        dc.GetSRCategoryStateFieldBehaviors(entity),
        true
      ),
      SRField.Device
    );

    // A device ID is kept only when both the case-device link and the device itself are enabled.
    // The Device field visibility is not applied to this list; it is returned as a separate flag.
    var visibleDeviceIds = entity.Devices
        .Where(deviceIssue => !deviceIssue.Disabled && !deviceIssue.Device.Disabled)
        .Select(it => it.DeviceId)
        .ToList();

    return new CaseDeviceListContext(
      IsMissing: false,
      IsDeviceFieldVisible: isDeviceFieldVisible,
      VisibleDeviceIds: visibleDeviceIds
    );
  }
}

/// <summary>
/// Contains resolved values used by the case device list view.
/// </summary>
public sealed record CaseDeviceListContext(bool IsMissing, bool IsDeviceFieldVisible, List<long> VisibleDeviceIds)
{
  public static CaseDeviceListContext Missing { get; } = new(
      IsMissing: true,
      IsDeviceFieldVisible: false,
      VisibleDeviceIds: []
  );
}
