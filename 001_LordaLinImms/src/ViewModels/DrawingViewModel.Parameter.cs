/*
 * Holds the saved state of the drawing screen: selection and isolation flags, the chosen drawing
 * set and location, nested list-screen parameters, the source work package or case to return to,
 * and the scene zoom, centre and layer filter. UpdateAccessibility runs the base check first, then
 * confirms the drawing still exists before refreshing the device container and trimming the
 * drawing-set ids. ResetToDefault restores the view defaults and clears the return context, and
 * IsEqual adds a DeviceContainer comparison to the base equality.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Serialization;
using DynamicData.Binding;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using SkiaSharp;

namespace LordaLin.Imms.ViewModels
{
    public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
    {
        public sealed partial class Parameter : BaseScreenParameter
        {
            [DataMember] public bool SelectionModeEnabled { get; set; }
            [DataMember] public bool IsolationModeEnabled { get; set; }
            [DataMember] public List<long> DrawingInSetSyncIds { get; set; } = null!;
            [DataMember] public long? SelectedDrawingSet { get; set; }
            [DataMember] public long? SelectedLocation { get; set; }
            [DataMember] public DrawingListViewModel.Parameter SourceDrawingListParameter { get; set; } = null!;
            [DataMember] public DrawingDeviceListViewModel.Parameter DeviceListParameter { get; set; } = null!;
            [DataMember] public DrawingCaseListViewModel.Parameter CaseListParameter { get; set; } = null!;

            [DataMember] public bool CameFromWorkPackageDetails { get; set; }
            [DataMember] public long? SourceWorkPackageId { get; set; }
            [DataMember] public WorkPackageListViewModel.Parameter SourceWorkPackageListParameter { get; set; } = null!;
            [DataMember] public long? SourceCaseId { get; set; }

            [DataMember] public string SourceCaseListParameterJson { get; set; } = null!;

            [DataMember] public float SceneScale { get; set; }
            [DataMember] public SKPoint SceneCenter { get; set; }
            /// <summary>
            /// This default must match the value ResetToDefault assigns, or a reset screen would
            /// show different layers than a new one.
            /// </summary>
            [DataMember] public RenderLayer RenderFilter { get; set; } = RenderLayer.Assembly | RenderLayer.RedBadge | RenderLayer.LockOut;
            [DataMember] public bool CanInvertColors { get; set; }
            [DataMember] public bool? ShouldInvertColors { get; set; }
            public DrawingObjectType DrawingObjectType { get; set; }

            [DataMember]
            public DrawingNavigationOptions DrawingNavigationOptions { get; set; }

            public override async Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
            {
                await base.UpdateAccessibility(dc, systemAccessible, ct);
                if (!IsAccessible)
                    return;
                // FirstOrDefaultAsync yields 0 for a long when no drawing has this SyncId, so 0 is
                // read as "drawing missing" on the next line.
                var drawingId = await dc.Set<Drawing>().Where(it => it.SyncId == DeviceContainer.DrawingSyncId).Select(it => it.Id).FirstOrDefaultAsync(ct);
                IsAccessible = drawingId != default;
                if (IsAccessible)
                {
                    // Runs only after the lookup succeeded, so the container is refreshed with a
                    // real database id.
                    RefreshDeviceContainer(null, drawingId);
                    // Keeps only the sync ids that still match a stored drawing; for example,
                    // stored [5, 9] with drawing 9 deleted becomes [5]. A null list makes the
                    // filter false, so the result is an empty list. No OrderBy is applied, so the
                    // order is whatever the query returns.
                    DrawingInSetSyncIds = await dc.Set<Drawing>()
                                                  .Where(it => it.SyncId.HasValue && DrawingInSetSyncIds != null && DrawingInSetSyncIds.Contains(it.SyncId.Value))
                                                  .Select(it => it.SyncId!.Value)
                                                  .ToListAsync(ct);
                }
            }

            public override void ResetToDefault()
            {
                base.ResetToDefault();
                SceneCenter = SKPoint.Empty;
                SceneScale = 0.0f;
                RenderFilter = RenderLayer.Assembly | RenderLayer.RedBadge | RenderLayer.LockOut;
                // The null-conditional call lets a reset work before any assemblies were ever
                // selected.
                SelectedAssemblies?.Clear();
                ClearDirectSourceNavigationContext();
                DeviceListParameter?.ResetToDefault();
            }

            /// <summary>
            /// Drops every link back to the work package or case screen the user came from, so
            /// later navigation no longer returns there.
            /// </summary>
            public void ClearDirectSourceNavigationContext()
            {
                CameFromWorkPackageDetails = false;
                SourceWorkPackageId = null;
                SourceWorkPackageListParameter = null!;
                SourceCaseId = null;
                SourceCaseListParameterJson = null!;
            }

            public override bool IsEqual(BaseScreenParameter other, bool includeFilters = true, bool useLocalFilters = false)
            {
                // The base comparison runs first, so the type check and the DeviceContainer
                // comparison run only when the shared fields already match.
                if (base.IsEqual(other, includeFilters, useLocalFilters))
                {
                    return other is Parameter parameter && DeviceContainer == parameter.DeviceContainer;
                }

                return false;
            }
        }
    }
}
