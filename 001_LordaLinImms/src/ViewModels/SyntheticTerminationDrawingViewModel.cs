/*
 * Loads the termination points of one device for one task template and filters them into the list
 * that is shown, plus the option lists the user picks from. SetParameter must run before
 * Initialize, because Initialize uses the stored ids and the requested conductor to load points,
 * work out the mode, choose starting selections, publish the options and then the projection. In
 * breaker mode the filter uses category and set number. Otherwise it keeps the bar points of one
 * conductor. Reactivation and update events trigger reloads, which a pending flag and a one-slot
 * semaphore collapse so that only one reload runs at a time. Opening a point navigates to its task
 * details and highlights it on non-phone devices.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Shows the terminations of a device for one task template: per conductor on the bars,
/// or per set and category for breaker landings. Tapping a termination opens its task.
/// </summary>
public sealed partial class SyntheticTerminationDrawingViewModel : ViewModelWithBackStack<SyntheticTerminationDrawingViewModel.Parameter>
{
    /// <summary>
    /// Navigation inputs. SetParameter copies them into fields that Initialize and later refreshes
    /// read.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long ParentDeviceId { get; init; }
        public long TaskTemplateId { get; init; }
        public string TaskTemplateName { get; init; } = null!;
        public string Conductor { get; init; } = null!;
        public bool UseOverlayPresentation { get; init; }
    }

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IFileManager fileManager;
    private readonly IEventBus eventBus;

    /// <summary>
    /// Lets only one RefreshCoreAsync run at a time. RefreshAsync tries it with a zero timeout and
    /// never waits on it.
    /// </summary>
    private readonly SemaphoreSlim refreshSemaphore = new(1, 1);
    /// <summary>
    /// The full loaded set. Every option list and projection below is derived from it, and each
    /// load replaces it.
    /// </summary>
    private IReadOnlyList<SyntheticTerminationPoint> points = [];

    private long parentDeviceId;
    private long taskTemplateId;
    /// <summary>
    /// Kept for the life of the instance so that each refresh can recompute the mode against newly
    /// loaded points.
    /// </summary>
    private string requestedConductor = null!;
    private bool isBreakerMode;
    /// <summary>
    /// Update events are ignored until Initialize has published once.
    /// </summary>
    private bool hasLoadedOnce;
    /// <summary>
    /// The first activation follows Initialize's own load, so only later activations reload.
    /// </summary>
    private bool hasActivatedOnce;
    /// <summary>
    /// 1 means a reload is still wanted. It is read and written only through Interlocked, so a
    /// request that arrives during a running reload is not lost.
    /// </summary>
    private int refreshPending;
    private bool overlayPresentationUnavailable;

    [Reactive]
    private IReadOnlyList<SyntheticTerminationPoint> currentProjection = [];
    [Reactive]
    private IReadOnlyList<long> setNumberOptions = [];
    [Reactive]
    private IReadOnlyList<SyntheticTerminationCategory> categoryOptions = [];
    [Reactive]
    private IReadOnlyList<string> conductorOptions = [];
    [Reactive]
    private long? selectedSetNumber;
    [Reactive]
    private SyntheticTerminationCategory? selectedCategory;
    [Reactive]
    private string? selectedConductor;
    [Reactive]
    private long? selectedTaskId;

    public bool IsOverlayPresentation { get; private set; }

    /// <summary>
    /// Overlay behaviour needs both the parameter and no earlier MarkOverlayPresentationUnavailable
    /// call. Nothing here resets that flag.
    /// </summary>
    private bool IsOverlayPresentationActive => IsOverlayPresentation && !overlayPresentationUnavailable;

    public string TaskTemplateName { get; private set; } = null!;

    public ReactiveCommand<long, Unit> SelectSetNumberCommand { get; }
    public ReactiveCommand<SyntheticTerminationCategory, Unit> SelectCategoryCommand { get; }
    public ReactiveCommand<string, Unit> SelectConductorCommand { get; }
    public ReactiveCommand<SyntheticTerminationPoint, Unit> OpenTerminationTaskCommand { get; }

    public SyntheticTerminationDrawingViewModel(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IFileManager fileManager,
        IEventBus eventBus)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));

        SelectSetNumberCommand = ReactiveCommand.Create<long>(SelectSetNumber);
        SelectCategoryCommand = ReactiveCommand.Create<SyntheticTerminationCategory>(SelectCategory);
        SelectConductorCommand = ReactiveCommand.Create<string>(SelectConductor);
        OpenTerminationTaskCommand = ReactiveCommand.CreateFromTask<SyntheticTerminationPoint>(OpenTerminationTaskAsync);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        parentDeviceId = parameter.ParentDeviceId;
        taskTemplateId = parameter.TaskTemplateId;
        TaskTemplateName = parameter.TaskTemplateName;
        requestedConductor = parameter.Conductor;
        IsOverlayPresentation = parameter.UseOverlayPresentation;
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);

        // Clears a highlight left over from an earlier display of this instance.
        SelectedTaskId = null;

        if (AppDeviceIdiom.IsNotPhone && !IsOverlayPresentation)
        {
            // On a non-phone, close whatever the right pane was hosting, then
            // collapse the sidebar so the drawing has the full width.
            await Navigator.ViewPresenter.CloseViewModelByTagAsync("RightFrame", ct);
            await eventBus.Post(new DisplaySideBarEvent(false, null));
        }

        // Points must be loaded first, because ApplyRequestedConductor searches them.
        // PublishProjection then filters by the selections it sets.
        points = await LoadPointsAsync(ct);

        ApplyRequestedConductor();
        PublishOptions();
        PublishProjection();

        hasLoadedOnce = true;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        this.eventBus.Subscribe(this)
            .DisposeWith(disposables);

        // Returning to this view reloads, so changes made in the details view show up.
        if (hasLoadedOnce && hasActivatedOnce)
            QueueRefresh();

        hasActivatedOnce = true;
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnClearSelectionEvent(ClearSelectionEvent _)
    {
        SelectedTaskId = null;
    }

    [Subscribe(EventHandlerType.MainThread)]
    private void OnUpdatesCreatedEvent(UpdatesCreatedEvent @event)
    {
        // Skips events that arrive before the first load and events that do not touch this device
        // or its loaded tasks.
        if (!hasLoadedOnce || !ShouldRefreshFrom(@event))
            return;

        QueueRefresh();
    }

    private void SelectSetNumber(long setNumber)
    {
        // For Breaker and Transformer the projection filters by category alone, so a set choice is
        // ignored here and the default set picked by SelectCategory is kept.
        if (isBreakerMode && SelectedCategory is
            SyntheticTerminationCategory.Breaker or SyntheticTerminationCategory.Transformer)
            return;

        SelectedSetNumber = setNumber;
        PublishProjection();
    }

    private void SelectCategory(SyntheticTerminationCategory category)
    {
        SelectedCategory = category;

        // Choosing Breaker or Transformer resets the set to the smallest breaker set, for example
        // sets 3, 1, 2 give 1. Outside breaker mode the default is null and the set stays
        // unchanged.
        if (category is SyntheticTerminationCategory.Breaker or SyntheticTerminationCategory.Transformer
            && GetDefaultSetNumber() is long defaultSetNumber)
        {
            SelectedSetNumber = defaultSetNumber;
        }

        PublishProjection();
    }

    private void SelectConductor(string conductor)
    {
        SelectedConductor = conductor;
        PublishProjection();
    }

    private async Task OpenTerminationTaskAsync(SyntheticTerminationPoint point, CancellationToken ct = default)
    {
        // A tap on a point that is no longer in the shown projection, such as one removed by a
        // refresh, does nothing.
        if (point == null || !CurrentProjection.Any(current => current.TaskId == point.TaskId))
            return;

        // Saved so that CompleteOpenTerminationTaskAsync can restore it if the details view fails
        // to open.
        var previousSelectedTaskId = SelectedTaskId;

        if (AppDeviceIdiom.IsNotPhone)
        {
            SelectedTaskId = point.TaskId;
        }

        if (!IsOverlayPresentationActive)
        {
            await eventBus.Post(new DisplaySideBarEvent(true, null));
        }

        // Only a phone without an active overlay passes this view's back stack along. Every other
        // case opens the details view with an empty back stack.
        var backStack = IsOverlayPresentationActive || !AppDeviceIdiom.IsPhone
            ? ImmutableStack<ViewModelBackStackEntry>.Empty
            : ToBackStack();
        var viewModel = await Navigator.Navigate(new ViewModelRequest(
            typeof(DeviceTaskDetailsListViewModel),
            new BaseTaskDetailsListViewModel.Parameter
            {
                EntityId = point.TaskId,
                BackStack = backStack,
                UseSyntheticTerminationPresentation = true,
            },
            ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow)), ct);

        await CompleteOpenTerminationTaskAsync(viewModel, previousSelectedTaskId, ct);
    }

    public void MarkOverlayPresentationUnavailable()
    {
        overlayPresentationUnavailable = true;
    }

    public void ClearOverlaySelection()
    {
        SelectedTaskId = null;
    }

    private async Task CompleteOpenTerminationTaskAsync(IViewModel? detailsViewModel, long? previousSelectedTaskId, CancellationToken ct)
    {
        // A null view model from Navigate is treated as the task no longer existing locally. The
        // earlier highlight returns and a message is shown.
        if (detailsViewModel == null)
        {
            SelectedTaskId = previousSelectedTaskId;
            await Navigator.NavigateMessage(AppResources.DeviceTaskNoLongerExistsOnClient, ct: ct);
        }
    }

    private void ApplyRequestedConductor()
    {
        // Compared ignoring case, and the first match decides the starting conductor and category.
        var initialPoint = points.FirstOrDefault(point =>
            string.Equals(point.Conductor, requestedConductor, StringComparison.OrdinalIgnoreCase));

        // Set before GetDefaultSetNumber is called, because that method returns null outside
        // breaker mode.
        isBreakerMode = ComputeIsBreakerMode(requestedConductor);

        if (initialPoint == null)
        {
            SelectedConductor = null;
            SelectedCategory = null;
            SelectedSetNumber = GetDefaultSetNumber();

            return;
        }

        SelectedConductor = initialPoint.Conductor;
        SelectedCategory = initialPoint.Category;
        // In breaker mode the smallest breaker set wins. Otherwise the default is null and the
        // matched point's own set is used.
        SelectedSetNumber = GetDefaultSetNumber() ?? initialPoint.SetNumber;
    }

    private long? GetDefaultSetNumber()
    {
        if (!isBreakerMode)
            return null;

        var setNumbers = points
            .Where(IsBreakerPoint)
            .Select(point => point.SetNumber)
            .ToList();

        // The count check avoids Min on an empty sequence, which would throw.
        return setNumbers.Count == 0
            ? null
            : setNumbers.Min();
    }

    private void PublishOptions()
    {
        // Set options come only from breaker landings, while categories come from every point.
        // Each list is assigned only when its contents change, so identical reloads keep the same
        // reference and raise no change notification.
        if (isBreakerMode)
        {
            var setNumbers = points
                .Where(IsBreakerPoint)
                .Select(point => point.SetNumber)
                .Distinct()
                .OrderBy(setNumber => setNumber)
                .ToList();
            var categories = points
                .Select(point => point.Category)
                .Distinct()
                .OrderBy(category => category)
                .ToList();

            if (!SetNumberOptions.SequenceEqual(setNumbers))
            {
                SetNumberOptions = setNumbers;
            }

            if (!CategoryOptions.SequenceEqual(categories))
            {
                CategoryOptions = categories;
            }

            if (ConductorOptions.Count > 0)
            {
                ConductorOptions = [];
            }
        }
        else
        {
            // Duplicates that differ only by case collapse to the first spelling seen, and the
            // result is sorted by ordinal. For example "L1", "l1", "L2" gives "L1", "L2".
            var conductors = points
                .Where(IsBarPoint)
                .Select(point => point.Conductor)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(conductor => conductor, StringComparer.Ordinal)
                .ToList();

            if (!ConductorOptions.SequenceEqual(conductors))
            {
                ConductorOptions = conductors;
            }

            if (SetNumberOptions.Count > 0)
            {
                SetNumberOptions = [];
            }

            if (CategoryOptions.Count > 0)
            {
                CategoryOptions = [];
            }
        }
    }

    private void PublishProjection()
    {
        // Breaker mode: no category gives nothing, a non-Conductor category gives every point in
        // that category across all sets, and the Conductor category needs a set and keeps points
        // of that set. Bar mode: a blank conductor gives nothing, otherwise the PBar and NBar
        // points of that conductor, ignoring case.
        IReadOnlyList<SyntheticTerminationPoint> projection = isBreakerMode
            ? SelectedCategory is null
                ? []
                : SelectedCategory != SyntheticTerminationCategory.Conductor
                    ? points.Where(point => point.Category == SelectedCategory).ToList()
                    : SelectedSetNumber is not null
                        ? points.Where(point => point.SetNumber == SelectedSetNumber && point.Category == SelectedCategory).ToList()
                        : []
            : string.IsNullOrWhiteSpace(SelectedConductor)
                ? []
                : points.Where(point =>
                    string.Equals(point.Conductor, SelectedConductor, StringComparison.OrdinalIgnoreCase) &&
                    IsBarPoint(point)).ToList();

        // Compares task ids and states in order, so a reload with identical results does not
        // replace the shown list.
        if (!ProjectionEquals(CurrentProjection, projection))
        {
            CurrentProjection = projection;
        }

        // Drops the highlight when the selected task has left the projection.
        if (SelectedTaskId is long selectedTaskId
            && CurrentProjection.All(point => point.TaskId != selectedTaskId))
        {
            SelectedTaskId = null;
        }
    }

    private bool ShouldRefreshFrom(UpdatesCreatedEvent @event)
    {
        // Any device update refreshes. A task update refreshes only when that task is among the
        // loaded points.
        return @event.UpdateActionData.GetActionDataIds(UpdateActionObject.Device).Any()
            || @event.UpdateActionData.GetActionDataIds(UpdateActionObject.DeviceTask).Any(id =>
                points.Any(point => point.TaskId == id));
    }

    private void QueueRefresh()
    {
        RefreshAsync(DisposeToken).RunAndForget(false);
    }

    private async Task RefreshAsync(CancellationToken ct)
    {
        // Trace: refresh A is running when B arrives. B sets the flag, claims it, finds the
        // semaphore busy, sets the flag again and returns. A finishes, its loop claims the flag,
        // and it runs one more pass that covers B.
        Interlocked.Exchange(ref refreshPending, 1);

        while (Interlocked.CompareExchange(ref refreshPending, 0, 1) == 1)
        {
            if (!await refreshSemaphore.WaitAsync(0, ct))
            {
                Interlocked.Exchange(ref refreshPending, 1);
                return;
            }

            try
            {
                await RefreshCoreAsync(ct);
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }
    }

    private async Task RefreshCoreAsync(CancellationToken ct)
    {
        points = await LoadPointsAsync(ct);

        // Reloaded points can change whether the requested conductor lands on breakers, so the
        // mode is recomputed before options are rebuilt.
        isBreakerMode = ComputeIsBreakerMode(requestedConductor);
        PublishOptions();

        if (isBreakerMode)
        {
            // A set that is still offered is kept. Otherwise the smallest option is used, or null
            // if there are none.
            if (SelectedSetNumber is long selectedSetNumber
                && !SetNumberOptions.Contains(selectedSetNumber))
            {
                SelectedSetNumber = SetNumberOptions.Count == 0 ? null : SetNumberOptions[0];
            }

            // A null category stays null, and with no options the old category is kept.
            if (SelectedCategory is SyntheticTerminationCategory selectedCategory
                && CategoryOptions.Count > 0
                && !CategoryOptions.Contains(selectedCategory))
            {
                SelectedCategory = CategoryOptions[0];
            }
        }

        PublishProjection();
    }

    private async Task<IReadOnlyList<SyntheticTerminationPoint>> LoadPointsAsync(CancellationToken ct)
    {
        var loadedPoints = await dataActionExecutor.Run(new GetSyntheticTerminationDrawingAction
        {
            ParentDeviceId = parentDeviceId,
            TaskTemplateId = taskTemplateId,
            FileManager = fileManager,
        }, ct);

        // A null result from the action is treated as an empty list.
        return loadedPoints ?? [];
    }

    private bool ComputeIsBreakerMode(string conductor)
    {
        // If the requested conductor first matches a Conductor-category point, breaker mode
        // depends on whether that conductor has any breaker landing. Otherwise any breaker landing
        // among all points turns it on.
        var match = points.FirstOrDefault(point =>
            string.Equals(point.Conductor, conductor, StringComparison.OrdinalIgnoreCase));

        return match is { Category: SyntheticTerminationCategory.Conductor }
            ? points.Where(point =>
                string.Equals(point.Conductor, match.Conductor, StringComparison.OrdinalIgnoreCase))
                .Any(IsBreakerPoint)
            : points.Any(IsBreakerPoint);
    }

    private static bool ProjectionEquals(
        IReadOnlyList<SyntheticTerminationPoint> current,
        IReadOnlyList<SyntheticTerminationPoint> next)
    {
        // The count check settles different lengths before any pairwise comparison.
        return current.Count == next.Count
            && current.Select(point => (point.TaskId, point.State))
                .SequenceEqual(next.Select(point => (point.TaskId, point.State)));
    }

    /// <summary>
    /// Load, source and both transformer landings count as breaker points, and they feed set
    /// options, the default set and the mode.
    /// </summary>
    private static bool IsBreakerPoint(SyntheticTerminationPoint point)
    {
        return point.LandingType is SyntheticTerminationLandingType.Load or
            SyntheticTerminationLandingType.Source or
            SyntheticTerminationLandingType.LoadTransformerPrimary or
            SyntheticTerminationLandingType.LoadTransformerSecondary;
    }

    /// <summary>
    /// Only PBar and NBar landings count as bar points, and they feed conductor options and the
    /// bar-mode projection.
    /// </summary>
    private static bool IsBarPoint(SyntheticTerminationPoint point)
    {
        return point.LandingType is SyntheticTerminationLandingType.PBar or
            SyntheticTerminationLandingType.NBar;
    }
}
