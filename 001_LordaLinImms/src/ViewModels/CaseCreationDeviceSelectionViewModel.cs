/*
 * Lets the user pick a device to create a case from, and hands the chosen device id back through
 * the Result task. SetParameter must run before Initialize, because the load reads the device id
 * that SetParameter stores. Initialize loads that device and its termination-type children into
 * the observable list the view binds to. The two commands and Dispose all complete the same
 * result, so whichever comes first decides it: a device id from CreateCaseCommand, or null from
 * closing or disposing.
 */
using DynamicData;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;

namespace LordaLin.Imms.ViewModels;

public class CaseCreationDeviceSelectionViewModel : ViewModelWithBackStack<CaseCreationDeviceSelectionViewModel.Parameter, long?>
{
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; set; }
    }

    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IAnalyticsManager analyticsManager;
    /// <summary>
    /// RunContinuationsAsynchronously keeps code that awaits Result from running inline inside the
    /// command or Dispose call that completes it.
    /// </summary>
    private readonly TaskCompletionSource<long?> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly SourceList<CaseCreationDeviceSelectionModel> models = new();
    public IObservableList<CaseCreationDeviceSelectionModel> Models => models;

    /// <summary>
    /// Stays 0 until SetParameter runs, so an Initialize before it looks up id 0 and throws.
    /// </summary>
    private long deviceId;

    public override Task<long?> Result => result.Task;

    public ReactiveCommand<CaseCreationDeviceSelectionModel, Unit> CreateCaseCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    public CaseCreationDeviceSelectionViewModel(
        IDataActionExecutor dataActionExecutor,
        IAnalyticsManager analyticsManager,
        IViewModelNavigator navigator)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));

        CreateCaseCommand = ReactiveCommand.Create<CaseCreationDeviceSelectionModel>(DoCreateCase);
        CloseWindowCommand = ReactiveCommand.Create(DoCloseWindow);
    }

    public override Task Initialize(CancellationToken ct = default) =>
        UpdateModelsAsync(ct);

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        deviceId = parameter.DeviceId;
    }

    public override void Dispose()
    {
        // Completes with null if nothing was chosen, so a caller awaiting Result does not wait
        // forever; the check is needed because SetResult throws on an already completed task.
        if (!result.Task.IsCompleted)
        {
            result.SetResult(default);
        }

        base.Dispose();
    }

    private async Task UpdateModelsAsync(CancellationToken ct)
    {
        // Loads the device untracked with its type and its children's types; no match for deviceId
        // throws instead of showing an empty list.
        var device = await dataActionExecutor.Run(async (dc, ct) => await dc.Set<Data.Entities.Device>()
                .Include(it => it.Type)
                .Include(it => it.Children).ThenInclude(it => it.Type)
                .AsNoTrackingWithIdentityResolution()
                .FirstOrDefaultAsync(it => it.Id == deviceId, ct),
            ct) ?? throw new InvalidOperationException("device");

        // The parent device is always first; among its termination-type children, those from
        // termination go to index 1, so the latest one comes right after the parent. For example,
        // children A (not from termination), B and C (both from termination) in that order give
        // [device, A], then [device, B, A], then [device, C, B, A]. A first child from termination
        // is simply appended, since the list holds only the parent.
        var list = new List<Data.Entities.Device> { device };
        foreach (var child in device.Children.Where(it => it.Type.IsTerminationType))
        {
            if (child.IsFromTermination() && list.Count > 1)
            {
                list.Insert(1, child);
            }
            else
            {
                list.Add(child);
            }
        }

        // Set replaces the whole list, so repeated initialization does not duplicate rows.
        models.Set(list.Select(it => new CaseCreationDeviceSelectionModel(it)));
    }

    private void DoCreateCase(CaseCreationDeviceSelectionModel model)
    {
        // The analytics call is not awaited, so the result is set at once.
        analyticsManager.Add(
            GetType(),
            "CaseCreationDeviceSelectionViewCreateCase",
            nameof(DoCreateCase),
            AnalyticsEventProperties.WithId(model.DeviceSyncId, nameof(CaseCreationDeviceSelectionModel.DeviceId)))
            .RunAndForget(false);
        // TrySetResult keeps the first completion, so a second click or a close after choosing is
        // ignored.
        result.TrySetResult(model.DeviceId);
    }

    private void DoCloseWindow()
    {
        analyticsManager.Add(
            GetType(),
            "CaseCreationDeviceSelectionViewCloseWindow",
            nameof(DoCloseWindow))
            .RunAndForget(false);
        // Closing gives null, so the caller can tell that no case should be created.
        result.TrySetResult(default);
    }
}
