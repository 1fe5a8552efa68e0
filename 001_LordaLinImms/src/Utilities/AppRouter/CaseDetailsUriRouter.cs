/*
 * Shows case details for a case URI, finding the case either by sync id or by number.
 * ParseQueryString dispatches on each query key, a database lookup turns the value into a local
 * id, and a case that is found is opened in the tab container before the side bar is shown.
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

public sealed class CaseDetailsUriRouter: BaseUriRouter
{
   private const string HostCanHandleString = "case";
   
   public CaseDetailsUriRouter(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IEventBus eventBus): base(navigator, dataActionExecutor, eventBus) {}

   protected override string GetHostCanHandleString()
   {
      return HostCanHandleString;
   }

   protected override async Task ParseQueryString(System.Collections.Specialized.NameValueCollection queryDictionary, CancellationToken ct)
   {
      // Each recognized key is handled on its own, so a query with both id and number can navigate
      // twice, in key order. A repeated key such as id=1&id=2 reads back as 1,2, which fails to
      // parse and opens nothing.
      foreach (var key in queryDictionary.AllKeys)
      {
         switch (key)
         {
            case "id":
               if (long.TryParse(queryDictionary.Get("id"), out long value))
                  await DoHandleCaseDetailsDisplayAsync(value, ct);
               break;
            case "number":
               await DoHandleCaseDetailsDisplayForNumberAsync(queryDictionary.Get("number")!, ct);
               break;
         }
      }
   }
   
   private async Task DoHandleCaseDetailsDisplayAsync(long caseSyncId, CancellationToken ct)
   {
      var caseId = await DataActionExecutor.Run((dc, ct2) =>
         dc.Set<SR>()
         .Where(it => it.SyncId == caseSyncId)
         .Select(it => it.Id)
         .FirstOrDefaultAsync(ct2), ct);
      
      // FirstOrDefaultAsync yields 0 when no case has this sync id, so an unknown id is ignored
      // without any message.
      if (caseId == 0)
         return;
      
      await DoDisplayCaseDetailsAsync(caseId, ct);
   }
   
   private async Task DoHandleCaseDetailsDisplayForNumberAsync(string caseNumber, CancellationToken ct)
   {
      // Lowercasing both sides makes the match case-insensitive, so the number ab-12 finds a case
      // stored as AB-12. When no case matches, the result is 0 and nothing opens.
      var caseId = await DataActionExecutor.Run((dc, ct2) =>
         dc.Set<SR>()
         .Where(it => it.Number.ToLower() == caseNumber.ToLower())
         .Select(it => it.Id)
         .FirstOrDefaultAsync(ct2), ct);
      
      if (caseId == 0)
         return;
      
      await DoDisplayCaseDetailsAsync(caseId, ct);
   }
   
   private async Task DoDisplayCaseDetailsAsync(long entityId, CancellationToken ct)
   {
      await Navigator.Navigate<CaseDetailsTabContainerViewModel, CaseDetailsTabContainerViewModel.Parameter>(new CaseDetailsTabContainerViewModel.Parameter()
      {
         EntityId = entityId,
         BackStack = AppDeviceIdiom.IsPhone ? Navigator.GetBackStack(!AppDeviceIdiom.IsApplePhone) : ImmutableStack<ViewModelBackStackEntry>.Empty
      }, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: Views.DuplicateViewModelPolicy.Allow), ct);
      // The side bar event is posted only after the navigation has completed.
      await EventBus.Post(new DisplaySideBarEvent(true));
   }
}
