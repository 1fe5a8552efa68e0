/*
 * Loads device state data for a quick filter once its view is first created, then opens either a
 * state list or a value list screen. SetParameter must run before the view is created, because it
 * stores the work activity, device ids and quick filter that the background load reads. The load
 * runs through the data action executor, groups per-device state rows, and decides whether the
 * user must pick a state first. CloseWindowAsync pops the back stack when it can and otherwise
 * closes the view.
 */
using System.Collections.Immutable;
using System.Reactive;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.DrawingModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public class DrawingQuickFilterViewModel : ViewModelWithBackStack<DrawingQuickFilterViewModel.Parameter>
{
    #region Fields

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Keeps navigation to once per instance, even if the view is created again.
    /// </summary>
    private bool initialized;
    private WorkActivity? workActivity;
    private List<long> deviceIds = [];
    private QuickFilterModel? quickFilter;
    private Action? onSelectionInitiatedAction;
    private Action<bool>? valueSelectedAction;

    #endregion

    public DrawingQuickFilterViewModel(IDataActionExecutor dataActionExecutor, IHasUserSession hasUserSession, IViewModelNavigator navigator)
        : base(navigator)
    {
        ArgumentNullException.ThrowIfNull(dataActionExecutor);

        this.dataActionExecutor = dataActionExecutor;
        this.hasUserSession = hasUserSession;
    }

    /// <summary>
    /// Throws ArgumentNullException for a null parameter, and InvalidOperationException when the
    /// work activity, device ids or quick filter is missing; the two callbacks may be null.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        if (parameter == null)
        {
            throw new ArgumentNullException(nameof(parameter));
        }

        base.SetParameter(parameter);

        workActivity = parameter.WorkActivity ?? throw new InvalidOperationException(nameof(workActivity));
        deviceIds = parameter.DeviceIds ?? throw new InvalidOperationException(nameof(deviceIds));
        quickFilter = parameter.QuickFilter ?? throw new InvalidOperationException(nameof(quickFilter));
        onSelectionInitiatedAction = parameter.OnSelectionInitiatedAction;
        valueSelectedAction = parameter.ValueSelectedAction;
    }

    /// <summary>
    /// With back stack entries, this goes back through GoBackCommand instead of closing the whole
    /// view.
    /// </summary>
    public async Task CloseWindowAsync()
    {
        if (CanGoBack)
        {
            GoBackCommand.InvokeCommand(Unit.Default);
            return;
        }

        await Navigator.Close(this);
    }

    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        if (initialized)
        {
            return;
        }

        // Started without awaiting and tied to DisposeToken, so disposing the view model cancels a
        // pending load.
        NavigateAsync(DisposeToken).RunAndForget();

        initialized = true;
    }

    #region Async methods

    /// <summary>
    /// The executor supplies the DataContext that the overload below needs.
    /// </summary>
    private Task NavigateAsync(CancellationToken ct = default)
    {
        return dataActionExecutor.Run(NavigateAsync, ct);
    }

    private async Task NavigateAsync(DataContext dc, CancellationToken ct2)
    {
        var stateModels = await new GetDeviceWithCustomFieldsStatusModelAction
            {
                HasUserSession = hasUserSession,
                DeviceIds = deviceIds,
                QuickFilter = quickFilter!,
            }
            .Execute(dc, ct2);

        // One model per distinct state, template and name. For example, rows (device 1, A),
        // (device 2, A), (device 3, B) give A with devices [1, 2] and B with [3].
        var filterStatusModels = stateModels
            .GroupBy(m => new { m.StateId, m.TaskTemplateId, m.Name })
            .Select(g => new QuickFilterStateModel
            {
                StateId = g.Key.StateId,
                TaskTemplateId = g.Key.TaskTemplateId,
                Name = g.Key.Name,
                DeviceIds = g.Select(x => x.DeviceId).ToList(),
            })
            .ToList();

        // A value-only filter or a single state group skips the extra query and bypasses state
        // selection; otherwise the action decides.
        var bypassStateFilter = quickFilter!.IsValueOnly || filterStatusModels.Count == 1
                ? true
                : await new GetDrawingQuickFilterValuesBypassStateFilterAction
                    {
                        HasUserSession = hasUserSession,
                        FilterStatusModels = filterStatusModels,
                        DeviceIds = deviceIds,
                        QuickFilter = quickFilter!,
                    }
                    .Execute(dc, ct2)
            ;

        // workActivity?.IsAllWork != false holds when the activity is null or IsAllWork is true,
        // so the state list appears only then and only without a bypass.
        if (!bypassStateFilter && workActivity?.IsAllWork != false)
        {
            // On Android phones the next screen starts with an empty back stack; elsewhere it
            // inherits this one, so going back can return through earlier screens.
            await Navigator.Navigate<DrawingQuickFilterStateListViewModel, DrawingQuickFilterStateListViewModel.Parameter>(
                new DrawingQuickFilterStateListViewModel.Parameter
                {
                    FilterStatusModels = filterStatusModels,
                    DeviceIds = deviceIds,
                    QuickFilter = quickFilter!,
                    BackStack = AppDeviceIdiom.IsAndroidPhone
                        ? ImmutableStack<ViewModelBackStackEntry>.Empty
                        : BackStack,
                    QuickFilterViewModel = this,
                    OnSelectionInitiatedAction = onSelectionInitiatedAction,
                    ValueSelectedAction = valueSelectedAction,
                },
                ViewPresenterOptionsProvider.GetOptions(
                    duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct2);
        }
        else if (workActivity.HasValue)
        {
            // Reached when the state step is bypassed or the activity is not all-work; with a
            // bypass and no activity, neither screen opens.
            await Navigator.Navigate<DrawingQuickFilterValueListViewModel, DrawingQuickFilterValueListViewModel.Parameter>(
                new DrawingQuickFilterValueListViewModel.Parameter
                {
                    WorkActivity = workActivity.Value,
                    DeviceIds = deviceIds,
                    QuickFilter = quickFilter!,
                    BackStack = AppDeviceIdiom.IsAndroidPhone
                        ? ImmutableStack<ViewModelBackStackEntry>.Empty
                        : BackStack,
                    QuickFilterViewModel = this,
                    OnSelectionInitiatedAction = onSelectionInitiatedAction,
                    ValueSelectedAction = valueSelectedAction,
                },
                ViewPresenterOptionsProvider.GetOptions(
                    duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow),
                ct2);
        }
    }

    #endregion

    /// <summary>
    /// Every property is nullable and init-only, but SetParameter rejects a missing work activity,
    /// device id list or quick filter.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public WorkActivity? WorkActivity { get; init; }

        public List<long>? DeviceIds { get; init; }

        public QuickFilterModel? QuickFilter { get; init; }

        public Action? OnSelectionInitiatedAction { get; init; }

        public Action<bool>? ValueSelectedAction { get; init; }
    }
}
