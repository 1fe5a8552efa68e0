/*
 * Result of loading a device list: ids, display and export models, summary and segment models, and
 * load-more flags.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Models;

public class DeviceListDataModel
{
    public EntityListSummaryBarModel SummaryBarModel { get; set; } = null!;
    public ICollection<long> DeviceIds { get; init; } = null!;
    public bool HasTotalDevices { get; init; }
    public bool? CanLoadMore { get; init; }
    public DeviceListFilterSegmentsModel SegmentsModel { get; init; } = null!;
    public List<DeviceListModel> Models { get; init; } = null!;
    public ICollection<DeviceExportableItemModel> ExportableModels { get; init; } = null!;

    /// <summary>
    /// Collections are empty rather than null, while SummaryBarModel, SegmentsModel and CanLoadMore
    /// stay null.
    /// </summary>
    public static DeviceListDataModel Empty(bool hasTotalDevices = false) =>
        new()
        {
            DeviceIds = ArraySegment<long>.Empty,
            HasTotalDevices = hasTotalDevices,
            Models = [],
            ExportableModels = ArraySegment<DeviceExportableItemModel>.Empty,
        };
}
