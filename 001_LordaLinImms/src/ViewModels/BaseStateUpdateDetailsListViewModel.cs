/*
 * Abstract base for a list window tied to one entity state update, with each subclass supplying
 * the undo step. SetParameter stores the update id and the companion details view model. While the
 * view model is active, it copies that details view model's title into its own Title. The close
 * command closes the details view model rather than this one, so SetParameter must run before
 * activation or closing.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseStateUpdateDetailsListViewModel : ViewModelWithBackStack<BaseStateUpdateDetailsListViewModel.Parameter>
{
  protected readonly IDataActionExecutor DataActionExecutor;
  protected readonly IHasUserSession HasUserSession;
  protected readonly IUserLocationService UserLocationService;

  protected BaseStateUpdateDetailsViewModel BaseStateUpdateDetailsViewModel;
  protected long EntityUpdateId;

  [Reactive]
  private string title;

  [Reactive]
  private EntityStateUpdateDetailsModel model;

  protected abstract Task DoUndoTransition(CancellationToken ct);

  public ReactiveCommand<Unit, Unit> UndoTransitionCommand { get; }

  public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

  protected BaseStateUpdateDetailsListViewModel(
    IDataActionExecutor dataActionExecutor,
    IViewModelNavigator navigator,
    IHasUserSession hasUserSession,
    IUserLocationService userLocationService)
    : base(navigator)
  {
    DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
    UserLocationService = userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

    // Both command bodies go through FuncDecorator.SynchronizedTaskNoWait before ReactiveCommand
    // wraps them; the undo body is abstract, so each subclass decides what undoing a transition
    // does.
    UndoTransitionCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoUndoTransition));
    CloseWindowCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCloseWindowAsync));
  }

  protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
  {
    base.OnActivated(disposables);

    // Blank or whitespace titles are dropped so an empty title never overwrites the current one.
    // The assignment is moved to the main thread because the details view model sets its title
    // after an awaited query. The subscription is disposed with the activation disposables.
    this.WhenAnyValue(it => it.BaseStateUpdateDetailsViewModel.Title)
      .Where((string? title) => !string.IsNullOrWhiteSpace(title))
      .ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe((string title) => Title = title)
      .DisposeWith(disposables);
  }

  public override void SetParameter(Parameter parameter)
  {
    base.SetParameter(parameter);

    EntityUpdateId = parameter.EntityUpdateId;
    BaseStateUpdateDetailsViewModel = parameter.BaseStateUpdateDetailsViewModel;
  }

  /// <summary>
  /// Closes the companion details view model, not this list, passing null as the second argument.
  /// </summary>
  private async Task DoCloseWindowAsync(CancellationToken ct = default)
  {
    await Navigator.Close(BaseStateUpdateDetailsViewModel, null, ct);
  }

#nullable disable
  /// <summary>
  /// Carries the update id and the details view model that owns this list; SetParameter copies both
  /// into fields.
  /// </summary>
  public sealed class Parameter : ViewModelBackStackParameter
  {
    public long EntityUpdateId { get; set; }

    public BaseStateUpdateDetailsViewModel BaseStateUpdateDetailsViewModel { get; set; }
  }
}
