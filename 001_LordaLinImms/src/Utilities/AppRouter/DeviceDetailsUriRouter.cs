/*
 * Shows device details for a device URI, finding the device either by sync id or by name.
 * ParseQueryString dispatches on each query key, a database lookup turns the value into a local
 * id, and a device that is found is opened in the details container before the side bar is shown.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities.AppRouter;

public sealed class DeviceDetailsUriRouter: BaseUriRouter
{
   private const string HostCanHandleString = "device";
   
   public DeviceDetailsUriRouter(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IEventBus eventBus): base(navigator, dataActionExecutor, eventBus) {}

   protected override string GetHostCanHandleString()
   {
      return HostCanHandleString;
   }

   protected override async Task ParseQueryString(System.Collections.Specialized.NameValueCollection queryDictionary, CancellationToken ct)
   {
      // Keys are handled independently, so when both id and name are present, each lookup that
      // finds a device navigates, in key order. A value-less entry such as ?foo gives a null key,
      // which matches no case and is skipped.
      foreach (var key in queryDictionary.AllKeys)
      {
         switch (key)
         {
            case "id":
               if (long.TryParse(queryDictionary.Get("id"), out long value))
                  await DoHandleDeviceDetailsDisplayAsync(value, ct);
               break;
            case "name":
               await DoHandleDeviceDetailsDisplayForNameAsync(queryDictionary.Get("name")!, ct);
               break;
         }
      }
   }
   
   private async Task DoHandleDeviceDetailsDisplayAsync(long deviceSyncId, CancellationToken ct)
   {
      var deviceId = await DataActionExecutor.Run((dc, ct2) =>
         dc.Set<Device>()
         .Where(it => it.SyncId == deviceSyncId)
         .Select(it => it.Id)
         .FirstOrDefaultAsync(ct2), ct);
      
      // A 0 from FirstOrDefaultAsync means no device has this sync id, and the route ends
      // silently.
      if (deviceId == 0)
         return;
      
      await DoDisplayDeviceDetailsAsync(deviceId, ct);
   }
   
   private async Task DoHandleDeviceDetailsDisplayForNameAsync(string entityName, CancellationToken ct)
   {
      // The name comparison lowercases both sides, so the name Pump-3 matches a stored pump-3. An
      // unmatched name yields 0 and is ignored.
      var deviceId = await DataActionExecutor.Run((dc, ct2) =>
         dc.Set<Device>()
         .Where(it => it.Name.ToLower() == entityName.ToLower())
         .Select(it => it.Id)
         .FirstOrDefaultAsync(ct2), ct);
      
      if (deviceId == 0)
         return;
      
      await DoDisplayDeviceDetailsAsync(deviceId, ct);
   }
   
   private async Task DoDisplayDeviceDetailsAsync(long entityId, CancellationToken ct)
   {
      await Navigator.Navigate<DeviceDetailsContainerViewModel, DeviceDetailsContainerViewModel.Parameter>(new DeviceDetailsContainerViewModel.Parameter()
      {
         EntityId = entityId,
         BackStack = AppDeviceIdiom.IsPhone ? Navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone) : ImmutableStack<ViewModelBackStackEntry>.Empty
      }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: Views.DuplicateViewModelPolicy.Allow), ct);
      // The side bar event is posted only after the device view navigation has completed.
      await EventBus.Post(new DisplaySideBarEvent(true));
   }
}
