/*
 * Builds the list of a device's ancestor locations for a go-to panel, and opens that location's
 * device list in the center frame when one is clicked. GetModelAsync reads the device's location
 * path, then loads each location whose path is a prefix of it, marking the one stored in the user
 * session as selected. HandleItemClickedAsync writes the clicked id into that same session store,
 * so the next model load highlights it, then navigates and posts a navigation event.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

public class DeviceLocationHierarchyViewModel : BaseGoToViewModel
{
    readonly IHasUserSession hasUserSession;
    readonly IEventBus eventBus;
    
    public DeviceLocationHierarchyViewModel(IViewModelNavigator navigator, IHasUserSession hasUserSession, IEventBus eventBus) : base(navigator)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
    }

    public static string LoadingText => AppResources.LoadingColonLocations;
    
    protected override async Task HandleItemClickedAsync(DeviceGoToItemModel model, CancellationToken ct)
    {
        // If the new location select is the same as the current device location, do nothing.

        if (Navigator.ViewPresenter.FindBackStackHeadParameterByTag("CenterFrame", out DeviceListViewModel.Parameter oldP) &&
            oldP.DeviceContainer.SystemId == ParentDeviceContainer.SystemId && oldP.LocationId == model.Id)
        {
            return;
        }

        // SelectedLocationId is read back by GetModelAsync to set IsSelected on the matching item.
        hasUserSession.UserSession.Store.Set("ShowGoToDetails", true);
        hasUserSession.UserSession.Store.Set("SelectedLocationId", model.Id);

        var p = new DeviceListViewModel.Parameter
        {
            DeviceContainer = ParentDeviceContainer,
            LocationId = model.Id
        };
        var options = new ViewPresenterOptions { Tag = "CenterFrame" };
        await Navigator.Navigate<DeviceListViewModel, DeviceListViewModel.Parameter>(p, options, ct);

        // The event is posted without being awaited, and only after navigation has completed.
        eventBus.Post(new NavigationPointChangeEvent(NavigationPoint.Devices)).RunAndForget();
    }
    
    protected override async Task<BaseGoToModel> GetModelAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        try
        {
            // The join keeps only a location with a materialized path, so if the device is missing
            // or its location has no path, the result is null and the default model is returned.
            var deviceLocationPath = await dc.Set<Device>()
                .Where(device => device.Id == DeviceId)
                .Join(dc.Set<Location>().Where(location => location.MaterializedPath != null),
                    d => d.LocationId, l => l.Id, (device, location) => location.MaterializedPath.Path)
                .FirstOrDefaultAsync(ct);

            if (string.IsNullOrWhiteSpace(deviceLocationPath))
            {
                return BaseGoToModel.Default;
            }

            // With nothing stored this falls back to 0, so only a location with Id 0 would be
            // marked selected.
            var selectedLocationId = hasUserSession.UserSession.Store.Get<long>("SelectedLocationId", 0L);

            var model = new BaseGoToModel
            {
                Title = AppResources.Locations
            };
            SourceList<DeviceGoToItemModel> list = model.ItemsSource;

            // A prefix match picks out ancestors: for a device path "/1/4/9/", the locations
            // "/1/", "/1/4/" and "/1/4/9/" match, and ordering by path puts the root first.
            var items = await dc.Set<Location>()
                .Where(it => it.MaterializedPath != null &&
                             deviceLocationPath.StartsWith(it.MaterializedPath.Path))
                .OrderBy(it => it.MaterializedPath.Path)
                .Select(it => new DeviceGoToItemModel
                {
                    Id = it.Id,
                    Name = it.Name,
                    IsSelected = it.Id == selectedLocationId
                })
                .ToListAsync(ct);

            list.Set(items);

            return model;
        }
        catch (Exception exc)
        {
            CrashHelper.TrackError(exc);
            ExceptionHandler.OnIgnoredException(exc);
            return BaseGoToModel.Default;
        }
    }
}
