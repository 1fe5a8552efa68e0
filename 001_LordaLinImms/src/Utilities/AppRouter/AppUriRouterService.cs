/*
 * Routes incoming app URIs to entity-specific routers once the main navigation view has appeared.
 * DoStart registers the three routers and subscribes to the event bus, and the first
 * NavigationViewAppearedEvent attaches UriReceivedEventHandler to the URI handler; DoStop and
 * Dispose detach it. Each URI goes to the first registered router whose CanHandleUri accepts it,
 * and if none does, a could-not-handle message is shown. A URI delivered while the handler is
 * being attached is stored as initialRoutingCompletion so WaitForInitialRoutingAsync can await it.
 * Later URIs are routed fire-and-forget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.AppRouter;

public sealed class AppUriRouterService: BackgroundService, IAppUriRouterService
{ 
   private readonly IViewModelNavigator navigator;
   private readonly IDataActionExecutor dataActionExecutor;
   private readonly IAppUriHandler appUriHandler;
   private readonly IEventBus eventBus;
   private readonly List<IEntityUriRouter> registeredRouters;
   /// <summary>
   /// Guards registeredRouters, initialRoutingCompletion and the two flags, which the URI handler,
   /// the event bus subscriber and the start and stop methods all touch.
   /// </summary>
   private readonly Lock syncRoot;
   private Task initialRoutingCompletion;
   private bool isMainViewAppeared;
   /// <summary>
   /// True only during the AddUriReceivedEventHandler call, so a URI delivered synchronously while
   /// the handler is being attached is recognized as the initial one.
   /// </summary>
   private bool isAttachingUriHandler;
   
   public AppUriRouterService(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IAppUriHandler appUriHandler, IEventBus eventBus)
   {
      this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
      this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
      this.appUriHandler = appUriHandler ?? throw new ArgumentNullException(nameof(appUriHandler));
      this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
      registeredRouters = new List<IEntityUriRouter>();
      syncRoot = new Lock();
      initialRoutingCompletion = Task.CompletedTask;
   }
   
   public Task WaitForInitialRoutingAsync(CancellationToken ct)
   {
      lock (syncRoot)
      {
         // Reads the field under the lock; cancelling ct ends only this wait, not the routing task
         // itself.
         return initialRoutingCompletion.WaitAsync(ct);
      }
   }
   
   protected override Task DoStart(CancellationToken ct)
   {
      if (!BranchBehaviors.IsUriRouterEnabled)
         return Task.CompletedTask;
      
      lock (syncRoot)
      {
         initialRoutingCompletion = Task.CompletedTask;
         isMainViewAppeared = false;
         isAttachingUriHandler = false;
         // Order matters: DoHandleUriEvent uses the first router whose host matches.
         registeredRouters.Add(new CaseCreateUriRouter(navigator, dataActionExecutor, eventBus));
         registeredRouters.Add(new CaseDetailsUriRouter(navigator, dataActionExecutor, eventBus));
         registeredRouters.Add(new DeviceDetailsUriRouter(navigator, dataActionExecutor, eventBus));
      }
      eventBus.Subscribe(this);
      return Task.CompletedTask;
   }
   
   protected override Task DoStop(CancellationToken ct)
   {
      if (!BranchBehaviors.IsUriRouterEnabled)
         return Task.CompletedTask;
      
      // Unsubscribing first means a NavigationViewAppearedEvent arriving after this point cannot
      // reattach the handler that is removed below.
      eventBus.Unsubscribe(this);
      lock (syncRoot)
      {
         appUriHandler.RemoveUriReceivedEventHandler(UriReceivedEventHandler);
         registeredRouters.Clear();
         initialRoutingCompletion = Task.CompletedTask;
         isMainViewAppeared = false;
         isAttachingUriHandler = false;
      }
      return Task.CompletedTask;
   }
   
   public override void Dispose()
   {
      appUriHandler.RemoveUriReceivedEventHandler(UriReceivedEventHandler);
      base.Dispose();
   }
   
   private void UriReceivedEventHandler(object? sender, AppUriHandlerEventArgs e)
   {
      ArgumentNullException.ThrowIfNull(e, nameof(e));
      if (e.Uri is null)
         throw new InvalidOperationException(nameof(e.Uri));
      
      Task? task = null;
      var isInitialAttachPending = false;
      lock (syncRoot)
      {
         // URIs that arrive before the main view has appeared are dropped, not queued.
         if (!isMainViewAppeared)
            return;
         
         // The async method runs up to its first await while the lock is still held.
         task = DoHandleUriEvent(e.Uri);
         if (isAttachingUriHandler)
         {
            initialRoutingCompletion = task;
            isInitialAttachPending = true;
         }
      }

      // The initial task is left for WaitForInitialRoutingAsync to observe, and any other routing
      // runs detached.
      if (!isInitialAttachPending)
         task.RunAndForget();
   }

   private async Task DoHandleUriEvent(Uri uri, CancellationToken ct = default)
   {
      var router = registeredRouters.FirstOrDefault(router => router.CanHandleUri(uri));
      if (router is null)
      {
         // No router matched, so the returned task completes only after the message view model's
         // Result completes.
         await DoDisplayUnhandledRouteMessageAsync(ct);
         return;
      }
      await router.Route(uri, ct);
   }
   
   private async Task DoDisplayUnhandledRouteMessageAsync(CancellationToken ct)
   {
      var messageViewModel = await navigator.NavigateMessage(AppResources.ApplicationCouldNotHandleProvidedUrl, ct: ct);
      if (messageViewModel is not null)
         await messageViewModel.Result.WaitAsync(ct);
   }
   
   [Subscribe]
   private void OnNavigationViewAppearedEvent(NavigationViewAppearedEvent _)
   {
      lock (syncRoot)
      {
         if (isMainViewAppeared)
            return;

         isMainViewAppeared = true;
         // If the handler is invoked from inside AddUriReceivedEventHandler on this thread, this
         // flag marks that URI as the initial one. The finally block clears the flag even if
         // attaching throws.
         isAttachingUriHandler = true;
         try
         {
            appUriHandler.AddUriReceivedEventHandler(UriReceivedEventHandler);
         }
         finally
         {
            isAttachingUriHandler = false;
         }
      }
   }
}
