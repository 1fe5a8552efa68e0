/*
 * Builds and hosts the pages of a what's-new walkthrough. Initialize creates one page view model
 * per model from WhatsNewModelProvider, passing each page its index, a last-page flag and this
 * view model's back stack, and then publishes all pages together. The constructor subscribes to
 * the event bus so that saved-file events reach every page, and Dispose removes that subscription
 * after disposing the pages. Closing records an analytics entry and then either goes back or
 * closes through the navigator.
 */
using System.Reactive.Linq;

namespace LordaLin.Imms.ViewModels;

public sealed class WhatsNewViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    private readonly IWhatsNewFileManager whatsNewFileManager;
    private readonly IDownloadManager downloadManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IEventBus eventBus;

    private readonly SourceList<WhatsNewPageViewModel> pageViewModels = new();

    public IObservableList<WhatsNewPageViewModel> PageViewModels =>
        pageViewModels.AsObservableList();

    public int PageNumber { get; set; }

    public static string Title => AppResources.WhatsNew;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public WhatsNewViewModel(
        IViewModelNavigator navigator,
        IWhatsNewFileManager whatsNewFileManager,
        IDownloadManager downloadManager,
        IAnalyticsManager analyticsManager,
        IEventBus eventBus)
        : base(navigator)
    {
        this.whatsNewFileManager = whatsNewFileManager
            ?? throw new ArgumentNullException(nameof(whatsNewFileManager));
        this.downloadManager = downloadManager
            ?? throw new ArgumentNullException(nameof(downloadManager));
        this.analyticsManager = analyticsManager
            ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.eventBus = eventBus
            ?? throw new ArgumentNullException(nameof(eventBus));

        CloseCommand = ReactiveCommand.CreateFromTask(
            DoCloseWhatsNewAsync
        );

        // Registers the [Subscribe] handler below, so Dispose must run to unregister it.
        eventBus.Subscribe(this);
    }

    public override void Dispose()
    {
        // Each page is disposed here before the list is emptied, because Initialize gives every
        // page a reclaimer that does nothing.
        pageViewModels.Items.ForAll(whatsNewPageViewModel =>
            whatsNewPageViewModel.Dispose()
        );

        pageViewModels.Clear();

        eventBus.Unsubscribe(this);

        base.Dispose();
    }

    public override async Task Initialize(
        CancellationToken ct = default)
    {
        pageViewModels.Clear();

        var models = WhatsNewModelProvider.GetModels();
        var modelsCount = models.Count;
        var pageModels = new List<WhatsNewPageViewModel>(modelsCount);

        foreach (var (model, page) in models.Select(( model, page) => (model, page)))
        {
            // Only the final index gets true. With three models, pages 0, 1 and 2 are built, and
            // only page 2 satisfies 3 - 1 == 2.
            var isLastPage = modelsCount - 1 == page;
            var viewModel = new WhatsNewPageViewModel(
                model,
                Navigator,
                whatsNewFileManager,
                downloadManager,
                page,
                isLastPage
            );
            
            viewModel.SetParameter(new ViewModelBackStackParameter
            {
                BackStack = ToBackStack(),
            });

            // Pages are initialized one at a time, each awaited before the next is built, and
            // cancellation stops the loop at the next awaited page.
            await viewModel.Initialize(ct);
            ((IViewModel)viewModel).Metadata.Reclaimer = _ => { };

            pageModels.Add(viewModel);
        }

        // One Set call after the loop means observers of PageViewModels see the complete set at
        // once rather than one change per page.
        pageViewModels.Set(pageModels);
    }

    private async Task DoCloseWhatsNewAsync(
        CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "CloseWhatsNew", nameof(DoCloseWhatsNewAsync));
        await DoCloseAsync(ct);
    }

    private async Task DoCloseAsync(
        CancellationToken ct)
    {
        // On an Android phone that has history, closing goes back through the back stack.
        // Otherwise the navigator closes this view model.
        if (AppDeviceIdiom.IsAndroidPhone && CanGoBack)
        {
            GoBackCommand.InvokeCommand();
        }
        else
        {
            await Navigator.Close(this, ct: ct);
        }
    }

    [Subscribe]
    private void OnWhatsNewFileSaved(WhatsNewFileSavedEvent @event)
    {
        foreach (var pageViewModel in pageViewModels.Items)
            pageViewModel.HandleWhatsNewFileSavedEvent(@event);
    }
}
