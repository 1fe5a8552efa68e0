/*
 * Opens the case creation view prefilled from a create-case URI. The contract, category and device
 * query values are sync ids. They are translated to local ids inside a single data action and then
 * passed as the new case's parameters.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.AppRouter;

public sealed class CaseCreateUriRouter: BaseUriRouter
{
   private const string HostCanHandleString = "create-case";
   
   private const string Contract = "contract";
   private const string Category = "category";
   private const string Device = "device";
   
   public CaseCreateUriRouter(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IEventBus eventBus): base(navigator, dataActionExecutor, eventBus) {}
   
   protected override string GetHostCanHandleString()
   {
      return HostCanHandleString;
   }

   protected override async Task ParseQueryString(System.Collections.Specialized.NameValueCollection queryDictionary, CancellationToken ct)
   {
      var parameters = await DataActionExecutor.Run(async (dc, ct2) =>
      {
         long? GetIdValue(string key)
         {
            // A missing or non-numeric value yields null and skips the lookup. For
            // ?contract=17&device=abc, only contract 17 is looked up, the device is treated as
            // absent, and the category stays null.
            if (long.TryParse(queryDictionary.Get(key), out long value))
               return value;
            
            return null;
         }
         
         var contractSyncId = GetIdValue(Contract);
         var contractId = contractSyncId is not null ? await IdToSyncIdConverter.GetId<Contract>(dc, contractSyncId.Value, ct2) : (long?)null;
         
         var categorySyncId = GetIdValue(Category);
         var categoryId = categorySyncId is not null ? await IdToSyncIdConverter.GetId<SRCategory>(dc, categorySyncId.Value, ct2) : (long?)null;
         
         var deviceSyncId = GetIdValue(Device);
         var deviceId = deviceSyncId is not null ? await IdToSyncIdConverter.GetId<Device>(dc, deviceSyncId.Value, ct2) : (long?)null;
         
         return (contractId, categoryId, deviceId);
      }, ct);
      
      await DoCreateCaseAsync(parameters, ct);
   }
   
   private async Task DoCreateCaseAsync((long? contractId, long? categoryId, long? deviceId) parameters, CancellationToken ct)
   {
      // Zero and null both mean absent here. Contract and device become empty lists, and the
      // category becomes null. On phones the navigator's current back stack is carried over, with
      // the flag set for non-Apple phones; on other devices the back stack is empty.
      await Navigator.Navigate<CaseUpdateViewModel, BaseUpdateViewModel.Parameter>(new BaseUpdateViewModel.Parameter()
      {
         ContractIds = (parameters.contractId is null || parameters.contractId == 0) ? new List<long>() : new List<long> { parameters.contractId.Value },
         OnlyFilterSelectedContractsIfAllExist = true,
         CategoryId = parameters.categoryId == 0 ? null : parameters.categoryId,
         CaseDeviceIds = (parameters.deviceId is null || parameters.deviceId == 0) ? new List<long>() : new List<long> { parameters.deviceId.Value },
         BackStack = AppDeviceIdiom.IsPhone ? Navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone) : ImmutableStack<ViewModelBackStackEntry>.Empty
      }, ct: ct).AwaitInitialization();
   }
}
