/*
 * Builds the parent-hierarchy list for one device and opens the details of an entry the user
 * clicks. GetModelAsync reads the device's materialized path, then selects every other enabled
 * device whose path is a prefix of it, sorted so the shallowest ancestor comes first.
 * HandleItemClickedAsync passes the clicked id, the current container and BackStack along, so
 * navigation history carries through.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public class DeviceParentHierarchyViewModel
    : BaseGoToViewModel
{
    public DeviceParentHierarchyViewModel(IViewModelNavigator navigator)
        : base(navigator)
    {
    }

    public System.Collections.Immutable.IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

    public static string LoadingText => AppResources.LoadingColonParentHierarchy;

    protected override Task HandleItemClickedAsync(LordaLin.Imms.Models.DeviceGoToItemModel model, CancellationToken ct)
    {
        DeviceDetailsContainerViewModel.Parameter parameter = new(){EntityId = model.Id, ParentDeviceContainer = ParentDeviceContainer, BackStack = BackStack};
        return Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(parameter, LordaLin.Imms.Views.ViewPresenterOptionsProvider.GetOptions(null, null, LordaLin.Imms.Views.DuplicateViewModelPolicy.Allow), ct);
    }

    protected override async Task<LordaLin.Imms.Models.BaseGoToModel> GetModelAsync(LordaLin.Imms.Data.DataContext dc, CancellationToken ct)
    {
        // This check sits outside the try, so cancellation before the first query propagates; a
        // cancellation during a query is caught below and yields the default model.
        ct.ThrowIfCancellationRequested();
        try
        {
            var deviceMaterializedPath = await dc.Set<Device>()
                .Where(it => it.Id == DeviceId && !it.Disabled && it.MaterializedPath != null)
                .Select(it => it.MaterializedPath.Path)
                .FirstOrDefaultAsync(ct);
            // A missing or disabled device, or one with a blank path, gives the default model
            // rather than an empty list.
            if (string.IsNullOrWhiteSpace(deviceMaterializedPath))
                return LordaLin.Imms.Models.BaseGoToModel.Default;

            var model = new LordaLin.Imms.Models.BaseGoToModel
            {
                Title = AppResources.ParentHierarchy
            };
            var sourceList = model.ItemsSource;
            // Ancestors are found by string prefix: for a path "A/B/C", devices at "A" and "A/B"
            // match, and the device itself is excluded by id.
            var items = await dc.Set<Device>()
                .Where(it => it.Id != DeviceId && !it.Disabled && it.MaterializedPath != null
                && deviceMaterializedPath.StartsWith(it.MaterializedPath.Path))
                .OrderBy(it => it.MaterializedPath.Path)
                .Select(it => new LordaLin.Imms.Models.DeviceGoToItemModel
                {
                    Id = it.Id,
                    Name = it.ResolveName
                })
                .ToListAsync(ct);
            sourceList.Set(items);
            return model;
        }
        catch (Exception e)
        {
            // Any failure is recorded and swallowed, so the view shows the default model.
            CrashHelper.TrackError(e);
            ExceptionHandler.OnIgnoredException(e);
            return LordaLin.Imms.Models.BaseGoToModel.Default;
        }
    }
}
