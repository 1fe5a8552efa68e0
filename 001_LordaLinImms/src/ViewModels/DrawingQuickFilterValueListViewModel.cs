/*
 * Shows the values of one quick filter within one filter state and toggles device selection as
 * values are picked. SetParameter stores the context, then Initialize loads the values through
 * GetDrawingQuickFilterValuesAction for the session's user. Initialize also flags each value whose
 * devices the object selection manager reports as selected. While the view is activated, device
 * selection changes raised by that manager refresh the same flags. A pick keeps the item's flag,
 * the quick filter's selection and the selection manager in step, and reports whether any devices
 * remain selected. Single-value filters replace the earlier choice and close the window.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingQuickFilterValueListViewModel : ViewModelWithBackStack<DrawingQuickFilterValueListViewModel.Parameter>
{
  // Methods

  public DrawingQuickFilterValueListViewModel(IViewModelNavigator navigator, IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IObjectSelectionManager objectSelectionManager) : base(navigator)

  {
    this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    this.objectSelectionManager = objectSelectionManager ?? throw new ArgumentNullException(nameof(objectSelectionManager));
    this.SelectItemCommand = ReactiveCommand.Create<DrawingQuickFilterValueModel>(this.DoSelectItem);
    this.CloseCommand = ReactiveCommand.CreateFromTask(this.DoCloseAsync);
  }

  public override async Task Initialize(CancellationToken ct = default)

  {
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
    // The linked token cancels loading when the caller cancels or when this view model is
    // disposed.
    await dataActionExecutor.Run(InitializeViewModelAsync, cts.Token);
  }

  public override void SetParameter(Parameter parameter)

  {
    base.SetParameter(parameter);
    this.deviceIds = parameter.DeviceIds;
    this.workActivity = parameter.WorkActivity;
    this.filterStateModel = parameter.FilterStateModel;
    this.quickFilter = parameter.QuickFilter;
    this.quickFilterViewModel = parameter.QuickFilterViewModel;
    this.onSelectionInitiatedAction = parameter.OnSelectionInitiatedAction;
    this.valueSelectedAction = parameter.ValueSelectedAction;
  }

  protected override void OnActivated(CompositeDisposable disposables)

  {
    base.OnActivated(disposables);
    // The handler is attached only while the view is activated. Adding the subscription to
    // disposables detaches it on deactivation, so an inactive view ignores selection changes.
    Observable.FromEventPattern<SelectionEventArgs>(eventHandler => this.objectSelectionManager.SelectionChanged += eventHandler, eventHandler => this.objectSelectionManager.SelectionChanged -= eventHandler).Subscribe(eventPattern => ObjectSelectionManagerOnSelectionChanged(eventPattern.Sender, eventPattern.EventArgs)).DisposeWith(disposables);
  }

  private async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)

  {
    // The user id is read from the session when loading runs. The action also receives the state
    // model chosen in the state list.
    List<DrawingQuickFilterValueModel> drawingQuickFilterValueModelList = await new GetDrawingQuickFilterValuesAction()
    {
      HasUserSession = hasUserSession,
      DeviceIds = deviceIds,
      WorkActivity = workActivity,
      UserId = hasUserSession.UserSession.UserId,
      QuickFilter = quickFilter,
      FilterStateModel = filterStateModel
    }.Execute(dc, ct);
    // Set replaces earlier items instead of appending, so loading again leaves no duplicates.
    items.Set(drawingQuickFilterValueModelList);
    this.NoItemsFoundText = this.items.Items.Any() ? string.Empty : $"{AppResources.NoItemsInStatusHaveValueFor} {quickFilter.Name}";

    this.Title = quickFilter.Name;

    // This runs after loading so that values whose devices were already selected, for example on
    // the drawing, open flagged.
    items.Items.ForAll(it => { it.IsSelected = this.objectSelectionManager.AreSelected(SelectedObjectType.Device, it.DeviceIds); });
  }

  private void ObjectSelectionManagerOnSelectionChanged(object? sender, SelectionEventArgs e)

  {
    // Values are matched by device ids, so selection changes for any other object type are
    // ignored.
    if (e.Type != SelectedObjectType.Device) return;
    foreach (var drawingQuickFilterValueModel in this.items.Items)
      drawingQuickFilterValueModel.IsSelected = this.objectSelectionManager.AreSelected(SelectedObjectType.Device, drawingQuickFilterValueModel.DeviceIds);
  }

  private void DoSelectItem(DrawingQuickFilterValueModel drawingQuickFilterValueModel)

  {
    // The initiation callback runs before any state changes, on both select and deselect.
    this.onSelectionInitiatedAction?.Invoke();
    if (drawingQuickFilterValueModel.IsSelected)
    {
      drawingQuickFilterValueModel.IsSelected = false;
      this.quickFilter.RemoveFromSelection(drawingQuickFilterValueModel.DeviceIds);
      // The callback gets true only if the quick filter still has selected devices after removal.
      // Removing the last selected value sends false.
      this.valueSelectedAction?.Invoke(this.quickFilter.SelectedDeviceIds.Any());
      this.objectSelectionManager.Deselect(SelectedObjectType.Device, drawingQuickFilterValueModel.DeviceIds);
    }
    else
    {
      // A single-value filter first deselects all of its devices in the manager and clears its own
      // selection. The new value therefore replaces any earlier one instead of adding to it.
      if (this.quickFilter.IsSingleValue)
      {
        this.objectSelectionManager.Deselect(SelectedObjectType.Device, this.quickFilter.DeviceIds);
        this.quickFilter.ClearSelection();
      }

      drawingQuickFilterValueModel.IsSelected = true;
      this.quickFilter.AddToSelection(drawingQuickFilterValueModel.DeviceIds);
      // This mirrors the deselect branch, but it reports after the addition, so it passes true
      // whenever the added value brought any device ids.
      this.valueSelectedAction?.Invoke(this.quickFilter.SelectedDeviceIds.Any());
      this.objectSelectionManager.Select(SelectedObjectType.Device, drawingQuickFilterValueModel.DeviceIds);
      // A single pick completes a single-value filter, so its window closes without waiting.
      // Multi-value filters stay open for further picks.
      if (this.quickFilter.IsSingleValue) this.DoCloseAsync().RunAndForget();
    }
  }

  Task DoCloseAsync()
  {
    return this.quickFilterViewModel?.CloseWindowAsync()!;
  }

  /// <summary>
  /// Initialization sets the title to the quick filter's name, replacing the static title used by
  /// the state list.
  /// </summary>
  [Reactive] private string title;

  [Reactive] private string noItemsFoundText;

  // Properties
  public IObservableList<DrawingQuickFilterValueModel> Items => this.items;
  public ReactiveCommand<DrawingQuickFilterValueModel, Unit> SelectItemCommand { get; }
  public ReactiveCommand<Unit, Unit> CloseCommand { get; }
  
  // Fields
  private readonly SourceList<DrawingQuickFilterValueModel> items = new();
  private readonly IDataActionExecutor dataActionExecutor;
  private readonly IHasUserSession hasUserSession;
  private readonly IObjectSelectionManager objectSelectionManager;
  private DrawingQuickFilterViewModel quickFilterViewModel;
  private List<long> deviceIds = [];
  private QuickFilterModel quickFilter;
  private QuickFilterStateModel filterStateModel;
  private WorkActivity workActivity;
  private Action onSelectionInitiatedAction;
  private Action<bool> valueSelectedAction;
  
  // Nested Types
  public sealed class Parameter : ViewModelBackStackParameter
  {
    public QuickFilterModel QuickFilter { get; init; }
    public WorkActivity WorkActivity { get; init; }
    public List<long> DeviceIds { get; init; }
    public DrawingQuickFilterViewModel QuickFilterViewModel { get; init; }
    /// <summary>
    /// This and FilterStateModel are settable after construction. The other parameters are
    /// init-only.
    /// </summary>
    public Action OnSelectionInitiatedAction { get; set; }
    public Action<bool> ValueSelectedAction { get; init; }
    public QuickFilterStateModel FilterStateModel { get; set; }
  }
}
