/*
 * Loads a location and its custom fields into a LocationUpdateModel and shows
 * LocationUpdateFormViewModel for it. It keeps the location id from SetParameter and loads once,
 * on the first view creation. It owns the model, disposing it with itself and reporting the form
 * dirty while the model is modified. A base view model in the same file counts file-processing
 * start and completion events received while activated. It sets CanSave to false while that count
 * is above zero.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Entity = LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.ViewModels;

public sealed partial class LocationUpdateViewModel : BaseDataActionViewModel<LocationUpdateViewModel.Parameter>
{
    private readonly IFileManager fileManager;
    private readonly IHasUserSession hasUserSession;

    /// <summary>
    /// Makes sure the form is loaded only on the first view creation, even if the view is created
    /// again later.
    /// </summary>
    private bool initialized;
    private long? locationId;
    private LocationUpdateModel locationUpdateModel = null!;

    [Reactive]
    private string title = null!;

    public LocationUpdateFormViewModel LocationUpdateFormViewModel { get; set; } = null!;

    public LocationUpdateViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IFileManager fileManager,
        IAnalyticsManager analyticsManager,
        IMessagePresenter messagePresenter,
        IHasUserSession hasUserSession,
        IEventBus eventBus)
        : base(dataActionExecutor, navigator, analyticsManager, messagePresenter)
    {
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));

        // Posts a memory-logging event when the view model is built, without awaiting it.
        eventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
            return;

        ShowUpdateFormAsync(DisposeToken).RunAndForget();
        initialized = true;
    }

    public override void Dispose()
    {
        // The model is null if loading never finished, hence the null-conditional call.
        locationUpdateModel?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// A null model matches no pattern, so the form reads as clean before loading finishes.
    /// </summary>
    protected override bool IsFormDirty() =>
        locationUpdateModel is { IsModified: true };

    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        // When a back stack entry exists, closing steps back instead of closing the window.
        if (CanGoBack)
        {
            GoBackCommand.InvokeCommand(Unit.Default);
            return Task.CompletedTask;
        }

        return base.DoCloseWindow(ct);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        locationId = parameter.LocationId;
    }

    private async Task ShowUpdateFormAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // A missing id means SetParameter did not supply one, and the load aborts with
        // InvalidOperationException.
        if (!locationId.HasValue)
            throw new InvalidOperationException(nameof(locationId));

        await DataActionExecutor.Run(async (dc, ct) =>
        {
            Entity.Location location = await GetLocationAsync(dc, locationId.Value, ct);
            // Custom fields are loaded for this location id and the current session's user.
            EntityCustomFieldsModel customFieldsModel = await new GetEntityCustomFieldsAction<LocationCustomFieldsEntity>
            {
                Entity = new LocationCustomFieldsEntity(locationId.Value),
                UserSyncId = hasUserSession.UserSession.UserId,
                FileManager = fileManager
            }.Execute(dc, ct);

            locationUpdateModel = new LocationUpdateModel(location) { CustomFieldsModel = customFieldsModel };
            Title = locationUpdateModel.GetFormTitle;

            await Navigator.Navigate<LocationUpdateFormViewModel, LocationUpdateFormViewModel.Parameter>(new LocationUpdateFormViewModel.Parameter
            {
                Model = locationUpdateModel,
                LocationUpdateViewModel = this,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty
            }, ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow), ct);
        }, ct);
    }

    /// <summary>
    /// EF Core's FirstAsync throws when no Location row has this id, so a stale id fails the load.
    /// </summary>
    private static Task<Entity.Location> GetLocationAsync(DbContext dc, long id, CancellationToken ct) =>
        dc.Set<Entity.Location>().FirstAsync(it => it.Id == id, ct);

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long? LocationId { get; init; }
    }
}

/// <summary>
/// A ViewModel that disables save buttons while file processing is in progress.
/// </summary>
public partial class LockableSaveButtonViewModelWithBackStack<TParameter> : ViewModelWithBackStack<TParameter> where TParameter : ViewModelBackStackParameter
{
    protected readonly IEventBus EventBus;

    /// <summary>
    /// Counts unfinished file-processing operations, and is changed only through Interlocked.
    /// </summary>
    private int activeLocks;

    [Reactive]
    private bool canSave;

    protected LockableSaveButtonViewModelWithBackStack(IViewModelNavigator navigator, IEventBus eventBus) : base(navigator)
    {
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        CanSave = true;
    }

    protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // The subscription is disposed when the view deactivates, so events raised while inactive
        // are not counted.
        EventBus.Subscribe(this).DisposeWith(disposables);
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnFileProcessStarted(FileProcessStartedEvent @event)
    {
        Interlocked.Increment(ref activeLocks);
        CanSave = false;
    }

    [Subscribe(EventHandlerType.Default)]
    private void OnFilesProcessed(FileProcessCompletedEvent @event)
    {
        // Two starts then two completions count 1, 2, 1, 0, so CanSave turns true only on the
        // second completion.
        if (Interlocked.Decrement(ref activeLocks) == 0)
            CanSave = true;
    }
}
