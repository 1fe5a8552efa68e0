/*
 * Lets the user choose the work activity a drawing is colored by or, when the custom coloring
 * filter is enabled, a coloring scheme and value. SetParameter must be called before Initialize,
 * which loads the list model for the chosen system and activity and starts loading the activities
 * without awaiting them. When the user session holds a stored custom coloring option, Initialize
 * also switches into custom mode. Dispose writes the outcome to the session and posts a
 * WorkActivityDisplayEvent, either for the custom value or for the chosen work activity.
 */
namespace LordaLin.Imms.ViewModels;

public sealed partial class WorkActivityListViewModel : BaseFilterListViewModel,
    IViewModelWithParameter<WorkActivityListViewModel.Parameter>
{
    private readonly IObjectSelectionManager objectSelectionManager;

    /// <summary>
    /// Both values come from SetParameter. selectedWorkActivity is never changed afterwards, so
    /// Dispose can tell whether a different activity was picked.
    /// </summary>
    private long selectedSystemId;
    private WorkActivity selectedWorkActivity;

    [Reactive] 
    private WorkActivityListModel model;
    
    [Reactive]
    private string allWorkText;

    [Reactive]
    private string coloringSchemeButtonTitle;

    /// <summary>
    /// Only the flip of this value matters: SetColoringSchemeAsync inverts it when leaving the
    /// custom scheme.
    /// </summary>
    [Reactive]
    private bool reloadItemsToggle;

    [Reactive]
    private DrawingColoringScheme coloringScheme;

    [Reactive]
    private DrawingCustomColoringValueModel selectedModel;

    protected override bool IncludeDrawingPins => false;

    public ReactiveCommand<bool, Unit> AllWorkSwitchChanged { get; }

    public ReactiveCommand<Unit, Unit> CloseWindowCommand { get; }

    private readonly SourceList<DeviceCustomFieldModel> customFields = new();
    private readonly SourceList<DrawingCustomColoringValueModel> coloringValues = new();
    
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public long SelectedSystemId { get; init; }

        public WorkActivity SelectedWorkActivity { get; init; }
    }

    public WorkActivityListViewModel(
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IHasUserSession hasUserSession,
        IViewModelNavigator navigator,
        IDrawingManager drawingManager,
        IObjectSelectionManager objectSelectionManager)
        : base(dataActionExecutor, eventBus, hasUserSession, navigator, drawingManager)
    {
        ArgumentNullException.ThrowIfNull(objectSelectionManager);
        this.objectSelectionManager = objectSelectionManager;

        AllWorkSwitchChanged = ReactiveCommand.Create<bool>(
            HandleAllWorkSwitchChanged
        );

        // The close delegate is wrapped by FuncDecorator.SynchronizedTaskNoWait before it becomes
        // a command. ActivitySelected and SetSelectedCustomColoringValue both close through this
        // command.
        CloseWindowCommand = ReactiveCommand.CreateFromTask(
            FuncDecorator.SynchronizedTaskNoWait(new Func<CancellationToken, Task>(DoCloseWindowAsync))
        );
        
        SetColoringSchemeCommand = ReactiveCommand.CreateFromTask<DrawingColoringScheme>(
            SetColoringSchemeAsync
        );

        SetCustomColoringOptionCommand = ReactiveCommand.CreateFromTask<DrawingCustomColoringOption>(
            SetCustomColoringOptionAsync
        );
        
        SetSelectedCustomColoringValueCommand = ReactiveCommand.Create<DrawingCustomColoringValueModel>(
            SetSelectedCustomColoringValue
        );
    }

    public void SetParameter(Parameter parameter)
    {
        selectedSystemId = parameter.SelectedSystemId;
        selectedWorkActivity = parameter.SelectedWorkActivity;
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);
        await InitializeModelsAsync(ct);
    }
    
    public override void Dispose()
    {
        base.Dispose();

        // Stops when no model was loaded, or when the custom filter is enabled and
        // SaveColoringOptions stored a custom value and posted its own event. Because of the
        // short-circuit, SaveColoringOptions runs only when the filter is enabled. When it returns
        // false, it has already removed the stored option before the work-activity path below
        // runs.
        if (Model is null || (BranchBehaviors.IsDrawingCustomColoringFilterEnabled && SaveColoringOptions()))
        {
            return;
        }

        // The activity is saved only when it differs from the one passed in, but the display event
        // below is posted either way.
        if (Model.WorkActivity != selectedWorkActivity)
        {
            Model.WorkActivity.Save(HasUserSession);
        }

        EventBus
            .Post(new WorkActivityDisplayEvent(Model.WorkActivity, null, null))
            .RunAndForget();
    }

    public void ActivitySelected(BaseFilterStateModel model)
    {
        // Rows that are not activity rows, or that carry no activity value, are ignored and leave
        // the window open.
        if (model is not WorkActivityListModel.WorkActivityModel activityModel
            || !activityModel.WorkActivity.HasValue)
            return;

        Model.SetWorkActivity(activityModel.WorkActivity.Value);
        CloseWindowCommand.InvokeCommand();
    }

    private async Task InitializeModelsAsync(CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        Model = await DataActionExecutor.Run(
            new GetWorkActivityListModelAction
            {
                DeviceId = selectedSystemId,
                WorkActivity = selectedWorkActivity,
                DrawingModel = DrawingModel,
                HasUserSession = HasUserSession,
                ObjectSelectionManager = objectSelectionManager,
                AllowUnscopedAllDevices = true,
            },
            ct
        );

        // Activity loading runs with DisposeToken and is not awaited. It can therefore outlive
        // Initialize, and it is bound to this view model's lifetime rather than to the caller's
        // token.
        DataActionExecutor
            .Run(
                new GetWorkActivityListModelActivitiesAction
                {
                    HasUserSession = HasUserSession,
                    DeviceIds = Model.DeviceIds,
                    WorkPackageIds = Model.WorkPackageIds,
                    WorkActivities = Model.WorkActivities,
                },
                DisposeToken
            )
            .RunAndForget();

        var customColoringFilterEnabled = BranchBehaviors.IsDrawingCustomColoringFilterEnabled;
        if (customColoringFilterEnabled)
        {
            customColoringFilterEnabled = await InitializeCustomColoringSchemeAsync(ct);
        }

        // A true result means custom mode was restored and SetCustomModels has already set Title,
        // so the default titles are skipped. In that case AllWorkText stays unset.
        if (customColoringFilterEnabled)
        {
            return;
        }

        Title = AppResources.SelectWorkActivity;
        AllWorkText = AppResources.ColorAllWork;
    }

    private void HandleAllWorkSwitchChanged(
        bool isOn)
    {
        // Switching to all-work or by-status resets any custom title left behind by
        // SetCustomModels.
        if (BranchBehaviors.IsDrawingCustomColoringFilterEnabled)
        {
            Title = AppResources.SelectWorkActivity;
            ColoringSchemeButtonTitle = isOn
                ? AppResources.AllWork
                : AppResources.ByStatus;
        }

        if (isOn)
        {
            Model.SetWorkActivity(WorkActivity.AllWork);
        }
        else
        {
            Model.SetPreviousWorkActivity();
        }

        EventBus
            .PostAnalyticsEvent(
                GetType(),
                "WorkActivityListAllWorkSwitchToggle",
                nameof(HandleAllWorkSwitchChanged)
            )
            .RunAndForget();
    }

    private Task DoCloseWindowAsync(
        CancellationToken ct = default)
    {
        return Navigator.Close(this, ct: ct);
    }

    #region Custom coloring scheme

    public IObservableList<DeviceCustomFieldModel> CustomFields =>
        customFields;

    public IObservableList<DrawingCustomColoringValueModel> ColoringValues =>
        coloringValues;

    public DrawingCustomColoringOption CustomColoringOption { get; private set; }

    public ReactiveCommand<DrawingColoringScheme, Unit> SetColoringSchemeCommand { get; }

    public ReactiveCommand<DrawingCustomColoringOption, Unit> SetCustomColoringOptionCommand { get; }

    public ReactiveCommand<DrawingCustomColoringValueModel, Unit> SetSelectedCustomColoringValueCommand { get; }

    private async Task<bool> InitializeCustomColoringSchemeAsync(
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        customFields.Set(await DataActionExecutor
            .Run(new GetDeviceListCustomFieldsAction
                {
                    HasUserSession = HasUserSession,
                    DeviceIds = GetDrawingDeviceIds(),
                },
                DisposeToken)
        );

        // Whether this key is present decides on its own if the window opens in custom mode.
        // SaveColoringOptions removes the key whenever a non-custom scheme or no value is kept.
        var deviceListColoringSchemeExists = HasUserSession
            .UserSession
            .Store
            .ContainsKey("DrawingCustomColoringOption");

        // For example, with no stored key and the model on WorkActivity.AllWork, the scheme is
        // AllWork. With no key and any other activity, it is ByStatus. With a stored key, it is
        // Custom whatever the activity.
        ColoringScheme = deviceListColoringSchemeExists
            ? DrawingColoringScheme.Custom
            : Model.WorkActivity.IsAllWork
                ? DrawingColoringScheme.AllWork
                : DrawingColoringScheme.ByStatus;

        CustomColoringOption = DrawingCustomColoringOption.Get(
            HasUserSession
        );

        // Without a stored option, only the button title is set, and returning false tells
        // InitializeModelsAsync to apply the default titles.
        if (!deviceListColoringSchemeExists)
        {
            ColoringSchemeButtonTitle = ColoringScheme is DrawingColoringScheme.AllWork
                ? AppResources.AllWork
                : AppResources.ByStatus;

            return false;
        }

        await SetCustomModels(ct);

        return true;
    }

    private async Task SetColoringSchemeAsync(
        DrawingColoringScheme option,
        CancellationToken ct = default)
    {
        // Moving from Custom to another scheme flips ReloadItemsToggle, which notifies anything
        // bound to it. Staying in Custom or entering it leaves the toggle alone.
        if (ColoringScheme is DrawingColoringScheme.Custom && option is not DrawingColoringScheme.Custom)
        {
            ReloadItemsToggle = !ReloadItemsToggle;
        }

        ColoringScheme = option;

        // AllWork and ByStatus reuse the switch handler, which also posts its analytics event.
        // Custom reloads the values for the current option, and any other value throws.
        switch (ColoringScheme)
        {
            case DrawingColoringScheme.AllWork:
                HandleAllWorkSwitchChanged(true);
                break;
            case DrawingColoringScheme.ByStatus:
                HandleAllWorkSwitchChanged(false);
                break;
            case DrawingColoringScheme.Custom:
                await SetCustomModels(ct);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private async Task SetCustomColoringOptionAsync(
       DrawingCustomColoringOption option)
    {
        if (option == null)
        {
            return;
        }

        CustomColoringOption = option;
        // Reapplying Custom reloads the coloring values for the new option and refreshes both
        // titles.
        await SetColoringSchemeAsync(DrawingColoringScheme.Custom);
    }

    private async Task SetCustomModels(
       CancellationToken ct)
    {
        // A missing option is replaced with a new default one, so the data action and the switch
        // below always have an option.
        CustomColoringOption ??= new DrawingCustomColoringOption();

        var values = await DataActionExecutor
            .Run(new GetDrawingCustomColoringValuesAction
                {
                    HasUserSession = HasUserSession,
                    DeviceIds = GetDrawingDeviceIds(),
                    Option = CustomColoringOption,
                },
                ct);

        coloringValues.Set(values);

        // Custom-field coloring takes its name from the first value and falls back to the generic
        // label when no values came back. An unknown coloring type throws.
        var fieldName = CustomColoringOption.ColoringType switch
        {
            DrawingCustomColoringType.DeviceType => AppResources.Type,
            DrawingCustomColoringType.CustomField => values.FirstOrDefault()?.Name ?? AppResources.CustomField,
            DrawingCustomColoringType.Location => AppResources.Location,
            DrawingCustomColoringType.Category => AppResources.Category,
            _ => throw new ArgumentOutOfRangeException()
        };

        Title = AppResources.Select + " " + fieldName;
        ColoringSchemeButtonTitle = CustomColoringOption.ColoringType == DrawingCustomColoringType.DeviceType
            ? AppResources.SystemElementType
            : fieldName;

        // The stored name is kept when it still matches a value. Otherwise the first value is
        // selected, or null when the list is empty. For example, SelectedName "B" with values A
        // and B selects B, while with values A and C it selects A.
        SelectedModel = !string.IsNullOrEmpty(CustomColoringOption.SelectedName)
            ? values.FirstOrDefault(it => it.Name == CustomColoringOption.SelectedName) ?? values.FirstOrDefault()
            : values.FirstOrDefault();
    }

    private bool SaveColoringOptions()
    {
        // Without a custom selection, the stored option is removed so the next Initialize does not
        // reopen in custom mode. Returning false lets Dispose save the work activity instead.
        if (ColoringScheme != DrawingColoringScheme.Custom ||
            SelectedModel is null)
        {
            HasUserSession
                .UserSession
                .Store
                .Remove("DrawingCustomColoringOption");

            return false;
        }

        // Custom coloring is stored together with the all-work activity, and the display event
        // carries the selected value. Returning true makes Dispose skip its own save and event.
        CustomColoringOption.SelectedName = SelectedModel.Name;
        CustomColoringOption.Save(HasUserSession);
        WorkActivity.AllWork.Save(HasUserSession);

        EventBus
            .Post(new WorkActivityDisplayEvent(WorkActivity.AllWork, SelectedModel, null))
            .RunAndForget();

        return true;
    }

    private void SetSelectedCustomColoringValue(
        DrawingCustomColoringValueModel selectedModel)
    {
        // A null value is ignored and leaves the window open.
        if (selectedModel is null)
            return;

        SelectedModel = selectedModel;
        CloseWindowCommand.InvokeCommand();
    }

    /// <summary>
    /// Returns an empty list when the drawing model or its devices are null.
    /// </summary>
    private List<long> GetDrawingDeviceIds() =>
        DrawingModel?.Devices?.Select(it => it.Id).ToList() ?? [];

    #endregion
}
