/*
 * Base for routers that claim a URI by its host and turn its query string into a navigation.
 * CanHandleUri compares the host with the subclass's string, and Route decodes the query into a
 * NameValueCollection that it hands to the subclass's ParseQueryString.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.ViewModels;
using System.Web;

namespace LordaLin.Imms.Utilities.AppRouter;

public abstract class BaseUriRouter: IEntityUriRouter
{
   protected readonly IViewModelNavigator Navigator;
   protected readonly IDataActionExecutor DataActionExecutor;
   protected readonly IEventBus EventBus;
   
   protected BaseUriRouter(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IEventBus eventBus)
   {
      Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
      DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
      EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
   }

   public bool CanHandleUri(Uri uri)
   {
      return uri.Host == GetHostCanHandleString();
   }

   public Task Route(Uri uri, CancellationToken ct = default)
   {
      // For a URI with host case and query ?id=42, the collection maps id to 42, and values are
      // URL-decoded.
      var queryDictionary = HttpUtility.ParseQueryString(uri.Query);
      return ParseQueryString(queryDictionary, ct);
   }

   protected abstract string GetHostCanHandleString();
   protected abstract Task ParseQueryString(System.Collections.Specialized.NameValueCollection queryDictionary, CancellationToken ct);
}
