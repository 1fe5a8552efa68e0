/*
 * Lists the filter states of one quick filter and, when a state is picked, opens the value list
 * for that state. SetParameter must run before Initialize, because Initialize reads the state
 * models, quick filter and callbacks that SetParameter stores. Initialize copies the supplied
 * states into an observable list and builds an empty-list message naming the quick filter. Picking
 * a state passes every stored parameter, plus this view's back stack, on to
 * DrawingQuickFilterValueListViewModel. The callbacks and the owning filter view model therefore
 * reach the value list unchanged.
 */
using System.Reactive;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingQuickFilterStateListViewModel : ViewModelWithBackStack<DrawingQuickFilterStateListViewModel.Parameter>
{
  // Methods

  public DrawingQuickFilterStateListViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator) : base(navigator)

  {
    ArgumentNullException.ThrowIfNull(dataActionExecutor);
    this.dataActionExecutor = dataActionExecutor;
    this.SelectItemCommand = ReactiveCommand.Create<QuickFilterStateModel>(this.DoSelectItem);
    this.CloseCommand = ReactiveCommand.CreateFromTask(this.DoCloseAsync);
  }

  public override async Task Initialize(CancellationToken ct = default)

  {
    // Linking to DisposeToken cancels initialization when this view model is disposed as well as
    // when the caller cancels. The linked source is disposed once Run completes.
    using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, DisposeToken);
    await dataActionExecutor.Run(InitializeViewModelAsync, cts.Token);
  }

  public override void SetParameter(Parameter parameter)

  {
    base.SetParameter(parameter);
    this.deviceIds = parameter.DeviceIds;
    this.quickFilter = parameter.QuickFilter;
    this.quickFilterViewModel = parameter.QuickFilterViewModel;
    // FilterStatusModels is the only parameter rejected when null, so a missing list fails here
    // rather than inside InitializeViewModelAsync.
    this.filterStatusModels = parameter.FilterStatusModels ?? throw new ArgumentNullException(nameof(filterStatusModels));
    this.valueSelectedAction = parameter.ValueSelectedAction;
    this.onSelectionInitiatedAction = parameter.OnSelectionInitiatedAction;
  }

  private Task InitializeViewModelAsync(DataContext dc, CancellationToken ct = default)

  {
    // Set replaces any earlier contents, so initializing again does not duplicate states. The
    // DataContext is not used, because the states come only from the parameter.
    items.Set(filterStatusModels);
    // With no states, the text is the resource string, a space, then the quick filter's name. With
    // at least one state it is empty.
    this.NoItemsFoundText = this.items.Items.Any() ? string.Empty : $"{AppResources.NoItemsHaveValueFor} {quickFilter.Name}";
    return Task.CompletedTask;
  }

  private void DoSelectItem(QuickFilterStateModel filterStateModel)

  {
    IViewModelNavigator navigator = this.Navigator;
    // The back stack is taken from this view so that going back from the value list returns to
    // this state list.
    DrawingQuickFilterValueListViewModel.Parameter parameter = new DrawingQuickFilterValueListViewModel.Parameter()
       {
            FilterStateModel = filterStateModel,
            DeviceIds = this.deviceIds,
            QuickFilter = this.quickFilter,
            QuickFilterViewModel = this.quickFilterViewModel,
            OnSelectionInitiatedAction = this.onSelectionInitiatedAction,
            ValueSelectedAction = this.valueSelectedAction,
            BackStack = this.ToBackStack()
        };
    var options = ViewPresenterOptionsProvider.GetOptions(null, null, DuplicateViewModelPolicy.Allow);
    CancellationToken disposeToken = this.DisposeToken;
    // The navigation is not awaited: RunAndForget lets the command return at once. The dispose
    // token cancels a navigation still running when this view model is disposed.
    navigator.Navigate<DrawingQuickFilterValueListViewModel, DrawingQuickFilterValueListViewModel.Parameter>(parameter, options, disposeToken).RunAndForget();
  }

  [Reactive] private string noItemsFoundText;

  // Properties
  public IObservableList<QuickFilterStateModel> Items => this.items;
  public ReactiveCommand<QuickFilterStateModel, Unit> SelectItemCommand { get; }
  public ReactiveCommand<Unit, Unit> CloseCommand { get; }

  Task DoCloseAsync()
  {
    // Closing asks the owning quick filter view model to close its window instead of navigating
    // back.
    return this.quickFilterViewModel?.CloseWindowAsync()!;
  }
  
  // Fields
  public static readonly string Title = AppResources.AllStatuses;
  /// <summary>
  /// This starts empty and is replaced by whatever list the parameter carries.
  /// </summary>
  private List<long> deviceIds = [];
  private readonly SourceList<QuickFilterStateModel> items = new();
  private readonly IDataActionExecutor dataActionExecutor;
  private QuickFilterModel quickFilter;
  private DrawingQuickFilterViewModel quickFilterViewModel;
  private Action onSelectionInitiatedAction;
  private Action<bool> valueSelectedAction;
  private List<QuickFilterStateModel> filterStatusModels;
  
  // Nested Types
  public sealed class Parameter : ViewModelBackStackParameter
  {
    public List<long> DeviceIds { get; init; }
    public QuickFilterModel QuickFilter { get; init; }
    public DrawingQuickFilterViewModel QuickFilterViewModel { get; init; }
    public Action OnSelectionInitiatedAction { get; init; }
    public Action<bool> ValueSelectedAction { get; init; }
    public List<QuickFilterStateModel> FilterStatusModels { get; set; }
  }
}
