using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Runtime.Serialization;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Screen that displays list of off-sheet references.
/// </summary>
public sealed partial class OffSheetDrawingReferencesViewModel : ViewModelWithBackStack<OffSheetDrawingReferencesViewModel.Parameter>, IRefreshableViewModel
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDrawingNavigator drawingNavigator;
    private readonly IEventBus? eventBus;
    private Parameter? parameter;

    /// <summary>
    /// Gets the command that navigates to referenced drawing.
    /// </summary>
    public ReactiveCommand<OffSheetDrawingReferenceRowModel, Unit> NavigateDrawingCommand { get; }

    /// <summary>
    /// Gets the command that changes reference scope.
    /// </summary>
    public ReactiveCommand<OffSheetReferenceScope, Unit> ChangeScopeCommand { get; }

    /// <summary>
    /// Gets the command that closes this view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    [Reactive]
    private OffSheetDrawingReferenceListModel model = OffSheetDrawingReferenceListModel.Empty;

    [Reactive]
    private bool isLoading;

    [Reactive]
    private string? currentDrawingName;

    [Reactive]
    private OffSheetReferenceScope activeScope;

    [Reactive]
    private string? activeScopeDisplayText;

    [Reactive]
    private bool hasSelectedDevices;

    /// <summary>
    /// Initializes a new instance of the <see cref="OffSheetDrawingReferencesViewModel"/> class.
    /// </summary>
    /// <param name="dataActionExecutor">An instance of <see cref="IDataActionExecutor"/>.</param>
    /// <param name="navigator">Instance of <see cref="IViewModelNavigator"/>.</param>
    /// <param name="drawingNavigator">An <see cref="IDrawingNavigator"/>.</param>
    /// <param name="eventBus">Optional event bus.</param>
    public OffSheetDrawingReferencesViewModel(
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IDrawingNavigator drawingNavigator,
        IEventBus? eventBus = null)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.drawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
        this.eventBus = eventBus;

        NavigateDrawingCommand = LockableReactiveCommand.CreateFromTask<OffSheetDrawingReferenceRowModel>(NavigateDrawingAsync);
        ChangeScopeCommand = LockableReactiveCommand.CreateFromTask<OffSheetReferenceScope>(ChangeScopeAsync);
        CloseCommand = LockableReactiveCommand.CreateFromTask(GoBack);
    }

    /// <inheritdoc/>
    public override Task Initialize(CancellationToken ct = default)
        => this.dataActionExecutor.Run(RefreshAsync, ct);

    /// <inheritdoc/>
    public override void SetParameter(Parameter value)
    {
        base.SetParameter(value);
        // The parameter is stored before the selection is normalised, because SetSelectedDeviceIds
        // writes through this.parameter.
        this.parameter = value ?? throw new ArgumentNullException(nameof(value));
        this.SetSelectedDeviceIds(this.parameter.SelectedDeviceIds);

        // A selected or single device scope with no usable selected ids falls back to all devices,
        // and the parameter is updated so the stored state matches the screen.
        if (!this.CanUseScope(this.parameter.ActiveScope))
        {
            this.parameter.ActiveScope = OffSheetReferenceScope.AllDevices;
        }

        this.SetActiveScope(this.parameter.ActiveScope);
        this.CurrentDrawingName = this.parameter.CurrentDrawingName;
    }

    /// <summary>
    /// Refreshes off-sheet references.
    /// </summary>
    /// <param name="dc">Database context.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A task.</returns>
    public async Task RefreshAsync(DataContext dc, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // Without a parameter there are no drawing or device ids to query, so the refresh does
        // nothing.
        if (this.parameter is null)
        {
            return;
        }

        // IsLoading is reset in finally so a failed or cancelled query never leaves the screen
        // stuck in its loading state.
        try
        {
            this.IsLoading = true;
            this.Model = await new GetOffSheetDrawingReferencesAction(this.parameter.CurrentDrawingId, this.GetScopeDeviceIds(), this.ActiveScope).Execute(dc, ct);
        }
        finally
        {
            this.IsLoading = false;
        }
    }

    /// <summary>
    /// Updates selected devices and invalidates location reference scopes that depend on them.
    /// </summary>
    /// <param name="selectedDeviceIds">Selected device ids.</param>
    public void InvalidateSelectedScope(IEnumerable<long> selectedDeviceIds)
    {
        if (this.parameter is null)
        {
            return;
        }

        // Only scopes that depend on the selection are affected; with the all devices scope the
        // current model stays valid.
        this.SetSelectedDeviceIds(selectedDeviceIds);

        if (this.UsesSelectedDevices(this.ActiveScope))
        {
            // When the selection becomes empty the scope drops to all devices, since a
            // selection-based scope cannot be used without ids.
            if (!this.HasSelectedDevices)
            {
                this.parameter.ActiveScope = OffSheetReferenceScope.AllDevices;
                this.SetActiveScope(this.parameter.ActiveScope);
            }

            // The old rows were built from the previous selection, so they are cleared rather than
            // shown stale; no reload is started here.
            this.Model = OffSheetDrawingReferenceListModel.Empty;
        }
    }

    /// <summary>
    /// Updates selected devices and invalidates location reference scopes that depend on them for a specific drawing.
    /// </summary>
    /// <param name="currentDrawingId">Drawing id that selected devices belong to.</param>
    /// <param name="selectedDeviceIds">Selected device ids.</param>
    public void InvalidateSelectedScope(
        long currentDrawingId,
        IEnumerable<long> selectedDeviceIds)
    {
        // Selection changes made on a different drawing are ignored, so one drawing's devices
        // never alter this screen's scope.
        if (this.parameter is null || this.parameter.CurrentDrawingId != currentDrawingId)
        {
            return;
        }

        this.InvalidateSelectedScope(selectedDeviceIds);
    }

    /// <inheritdoc/>
    protected override async Task GoBackCore(CancellationToken ct = default)
    {
        // Only on non-phone layouts, and only when an event bus was supplied, is the side bar
        // restored to normal width before leaving.
        if (AppDeviceIdiom.IsNotPhone && this.eventBus is not null)
        {
            await this.eventBus.Post(new DisplaySideBarEvent(true, MainViewSideBarWidth.Normal));
        }

        await base.GoBackCore(ct);
    }

    private async Task ChangeScopeAsync(OffSheetReferenceScope scope, CancellationToken ct)
    {
        if (this.parameter is null)
        {
            return;
        }

        // A scope that needs selected devices is ignored while none are selected, leaving the
        // current scope unchanged.
        if (!this.CanUseScope(scope))
        {
            return;
        }

        this.SetActiveScope(scope);
        this.parameter.ActiveScope = scope;
        // Initialize reruns RefreshAsync inside the data executor, so the list reloads for the new
        // scope.
        await this.Initialize(ct);
    }

    /// <summary>
    /// Both selection-based scopes query the same selected ids; any other scope uses the full
    /// device list. Callers must have set the parameter first.
    /// </summary>
    private IReadOnlyCollection<long> GetScopeDeviceIds()
        => this.ActiveScope switch
        {
            OffSheetReferenceScope.SelectedDevices => this.parameter!.SelectedDeviceIds,
            OffSheetReferenceScope.SingleDevice => this.parameter!.SelectedDeviceIds,
            _ => this.parameter!.AllDeviceIds,
        };

    private void SetSelectedDeviceIds(IEnumerable<long>? selectedDeviceIds)
    {
        // Ids of zero or less and duplicates are removed, and a null input becomes an empty list,
        // so [3, 0, 3, 5] becomes [3, 5].
        this.parameter!.SelectedDeviceIds = selectedDeviceIds?
            .Where(id => id > 0)
            .Distinct()
            .ToList() ?? [];

        this.HasSelectedDevices = this.parameter.SelectedDeviceIds.Count > 0;
    }

    private bool CanUseScope(OffSheetReferenceScope scope)
        => !this.UsesSelectedDevices(scope) || this.HasSelectedDevices;

    private bool UsesSelectedDevices(OffSheetReferenceScope scope)
        => scope is OffSheetReferenceScope.SelectedDevices or OffSheetReferenceScope.SingleDevice;

    private void SetActiveScope(OffSheetReferenceScope scope)
    {
        this.ActiveScope = scope;
        this.ActiveScopeDisplayText = AppResources.Scope + ": " + GetScopeName(scope);
    }

    private static string GetScopeName(OffSheetReferenceScope scope)
        => scope switch
        {
            OffSheetReferenceScope.SelectedDevices => AppResources.SelectedDevices,
            OffSheetReferenceScope.SingleDevice => AppResources.Device,
            _ => AppResources.AllDevices,
        };

    private Task NavigateDrawingAsync(OffSheetDrawingReferenceRowModel row, CancellationToken ct)
    {
        // Opening the drawing that is already displayed is skipped, so the same drawing is never
        // pushed twice.
        if (row is null
            || this.drawingNavigator.IsDisplayingDrawing(row.DrawingId))
        {
            return Task.CompletedTask;
        }

        return this.drawingNavigator.DisplayDrawingViewerAsync(
            row.DrawingId,
            options: new DrawingNavigationOptions
            {
                ShowDeviceDetails = true,
                ObjectType = DrawingObjectType.Device,
                Id = row.ReferencedDeviceId,
                DrawingInSetSyncIds = row.DrawingInSetSyncIds?.ToList(),
            },
            ct: ct);
    }

    /// <summary>
    /// Parameter for <see cref="OffSheetDrawingReferencesViewModel"/>.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Gets or sets the current drawing id.
        /// </summary>
        [DataMember]
        public long CurrentDrawingId { get; set; }

        /// <summary>
        /// Gets or sets the current drawing name.
        /// </summary>
        [DataMember]
        public string? CurrentDrawingName { get; set; }

        /// <summary>
        /// Gets or sets all in-scope device ids.
        /// </summary>
        [DataMember]
        public List<long> AllDeviceIds { get; set; } = [];

        /// <summary>
        /// Gets or sets the selected device ids.
        /// </summary>
        [DataMember]
        public List<long> SelectedDeviceIds { get; set; } = [];

        /// <summary>
        /// Gets or sets the active reference scope.
        /// </summary>
        [DataMember]
        public OffSheetReferenceScope ActiveScope { get; set; }

    }
}
