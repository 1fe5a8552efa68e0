/*
 * A form for adding a comment to a device. SetParameter stores the device id, and Initialize
 * creates a DeviceUpdateModel for it and starts change monitoring, which IsFormDirty reads.
 * CreateCommentCommand first validates the model through the data executor. If there are errors
 * they replace ErrorMessages and the form stays open. If there are none, the device update is
 * created through the action manager and the form closes without the dirty-form check.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using DynamicData;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class DeviceCommentCreateViewModel
    : FormViewModelWithLockableSaveButton<DeviceCommentCreateViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDeviceActionManager deviceActionManager;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// Set only by SetParameter, so SetParameter must run before Initialize builds the model.
    /// </summary>
    private long deviceId;

    public IFileManager FileManager { get; }
    public IFormFileManager FormFileManager { get; }

    [Reactive] private DeviceUpdateModel model;

    public ReactiveUI.ReactiveCommand<Unit, Unit> CreateCommentCommand { get; }

    public DynamicData.SourceList<string> ErrorMessages { get; } = new();

    public DeviceCommentCreateViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager,
        IEventBus eventBus,
        IDataActionExecutor dataActionExecutor,
        IDeviceActionManager deviceActionManager,
        IFileManager fileManager,
        IFormFileManager formFileManager,
        IMessagePresenter messagePresenter)
        : base(navigator, analyticsManager, messagePresenter, eventBus)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.deviceActionManager = deviceActionManager ?? throw new ArgumentNullException(nameof(deviceActionManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        FormFileManager = formFileManager ?? throw new ArgumentNullException(nameof(formFileManager));
        CreateCommentCommand = ReactiveUI.ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoCreateCommentAsync));
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long DeviceId { get; init; }
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        deviceId = parameter.DeviceId;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        Model = new DeviceUpdateModel { DeviceId = deviceId };
        // Monitoring starts after DeviceId is assigned, and IsFormDirty reports the IsModified
        // value it maintains.
        Model.StartChangeMonitoring();
        return Task.CompletedTask;
    }

    protected override bool IsFormDirty()
    {
        return Model.IsModified;
    }

    private async Task DoCreateCommentAsync(CancellationToken ct)
    {
        // The results are materialized once, so the count check and ErrorMessages.Set use the same
        // snapshot.
        var errorMessages = (await DoValidateModelAsync(ct)).ToArray();

        if (errorMessages.Length > 0)
        {
            ErrorMessages.Set(errorMessages);
        }

        else
        {
            await deviceActionManager.CreateDeviceUpdate(Model, null, ViewPresenterOptionsProvider.GetOptions(), ct);
            // overrideCheck is true because the model is still marked as modified after a
            // successful save, which would otherwise block closing.
            await CloseIfNotDirty(overrideCheck: true, ct: ct);
        }
    }

    private Task<IEnumerable<string>> DoValidateModelAsync(CancellationToken ct)
    {
        // The inner ct is the token the executor hands to the lambda, and it shadows the method's
        // parameter.
        return dataActionExecutor.Run((dc, ct) => Model.ValidateModelAsync(dc, ct), ct);
    }
}
