using FluentValidation;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.ViewModels;

public partial class BaseCaseListParameter : BaseScreenParameter
{
    /// <summary>
    /// True to group entities within the displayed list. If null, grouping is not supported.
    /// </summary>
    [DataMember]
    public EntityGrouping Grouping { get; set; }

    /// <summary>
    /// True to display the current user's updates only when navigating.
    /// </summary>
    [IgnoreDataMember]
    [JsonIgnore]
    public bool FilterByCurrentUserUpdates { get; set; }

    [Reactive]
    [DataMember]
    private string segmentName;

    [Reactive]
    [DataMember]
    private long? categoryId;

    /// <inheritdoc/>
    public override void ResetToDefault()
    {
        base.ResetToDefault();
        // Both filters return to null, meaning no segment or category filter.
        SegmentName = null;
        CategoryId = null;
    }

    /// <inheritdoc/>
    public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
    {
        // Accessibility is forced on when the device container does not hold a valid system,
        // whatever systemAccessible says.
        IsAccessible = systemAccessible || !DeviceContainer.IsValidSystem;
        if (!IsAccessible)
        {
            return;
        }

        // If the sidebar setting is invalid (but available), clear it instead of failing.
        var exists = await EntityExistsBySyncIdAsync<SR>(dc, SidebarId, ct);
        // A sidebar id whose sync id no longer exists is reset to 0 rather than failing the whole
        // parameter.
        if (!exists) SidebarId = 0;
    }

    /// <inheritdoc/>
    public override bool IsEqual(BaseScreenParameter other, bool includeFilters = true, bool useLocalFilters = false)
    {
        // Base equality runs first; the segment and category checks only add to it and apply
        // whatever includeFilters says.
        if (!base.IsEqual(other, includeFilters, useLocalFilters))
            return false;

        // A parameter of another type never equals this one, even when the base fields match.
        var param = other as BaseCaseListParameter;
        return param != null
               && SegmentName == param.SegmentName
               && CategoryId == param.CategoryId;
    }
}
