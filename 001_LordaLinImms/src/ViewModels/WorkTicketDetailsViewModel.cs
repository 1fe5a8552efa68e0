/*
 * Presents the details of one work ticket together with a refresh status line. RefreshAsync builds
 * the whole Model through GetWorkTicketDetailsModelAction for the current WorkTicketId.
 * UpdateRefreshStatus records the last refresh time and whether a refresh is running, then formats
 * RefreshStatusText from those, the server connection state and the local time. While the view
 * model is activated, each network status change reformats the text from the stored values, so the
 * connection part stays current between refreshes.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels
{
    public sealed partial class WorkTicketDetailsViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
    {
        private readonly INetworkStatusMonitor networkStatusMonitor;

        [Reactive]
        public partial bool DataLoadTimedOut { get; set; }

        [Reactive]
        public partial WorkTicketDetailsModel Model { get; set; }

        [Reactive]
        public partial string RefreshStatusText { get; set; }

        [Reactive]
        public partial bool IsCheckingForUpdates { get; set; }

        /// <summary>
        /// Kept so the network status handler can reformat the text with the same refresh time that
        /// UpdateRefreshStatus last received.
        /// </summary>
        private DateTime? lastRefreshAt;

        public WorkTicketDetailsViewModel(
            ITimeZoneOffsetProvider timeZoneOffsetProvider,
            INetworkStatusMonitor networkStatusMonitor,
            IMessagePresenter messagePresenter)
        {
            TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
            this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));
            // Shows a fixed explanatory message about the refresh status, passing the command's
            // cancellation token to the presenter.
            ShowRefreshInfoCommand = ReactiveCommand.CreateFromTask(async ct =>
            {
                await messagePresenter.Present(AppResources.DeviceDetailsRefreshStatusInfo, ct: ct);
                return Unit.Default;
            });
        }

        public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

        public long WorkTicketId { get; set; }

        public static string LoadingText => AppResources.LoadingColonDetails;

        public ReactiveCommand<Unit, Unit> ShowRefreshInfoCommand { get; }

        public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
        {
            // Each refresh replaces Model wholesale rather than updating it in place.
            Model = await new GetWorkTicketDetailsModelAction(WorkTicketId, TimeZoneOffsetProvider).Execute(dc, ct);
        }

        public void UpdateRefreshStatus(DateTime? refreshedAt, bool isRefreshing)
        {
            lastRefreshAt = refreshedAt;
            IsCheckingForUpdates = isRefreshing;
            RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(
                refreshedAt,
                isRefreshing,
                networkStatusMonitor.IsServerConnectionReady(),
                DateTime.Now);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);

            // Adding the subscription to the activation disposables means it lives only while the
            // view model is activated. ObserveOn moves the handler onto the main thread scheduler,
            // whatever thread raises StatusChanged.
            Observable
                .FromEventPattern<NetworkStatusEventArgs>(
                    handler => networkStatusMonitor.StatusChanged += handler,
                    handler => networkStatusMonitor.StatusChanged -= handler)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    RefreshStatusText = DeviceDetailsRefreshStatusFormatter.Format(
                        lastRefreshAt,
                        IsCheckingForUpdates,
                        networkStatusMonitor.IsServerConnectionReady(),
                        DateTime.Now);
                })
                .DisposeWith(disposables);
        }
    }
}
