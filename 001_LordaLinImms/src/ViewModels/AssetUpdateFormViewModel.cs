/*
 * Drives the editable asset update form that AssetUpdateViewModel opens once it has loaded an
 * AssetUpdateModel. SetParameter links the two view models in both directions, so the form can
 * send its title to the host and hand closing and location picking to it. Saving clears and
 * sanitizes the model, then validates it inside a data action. Only when there are no errors, and
 * the model is modified or carries a transition, does it store autocomplete suggestions, create
 * the update and close without the dirty prompt.
 */
namespace LordaLin.Imms.ViewModels;

[SuppressMessage("Style", "VSTHRD100:Avoid async void methods")]
public sealed partial class AssetUpdateFormViewModel
    : LockableSaveButtonViewModelWithBackStack<AssetUpdateFormViewModel.Parameter>
{
    private readonly IAssetActionManager assetActionManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IDataActionExecutor dataActionExecutor;
    /// <summary>
    /// Stays null! until SetParameter assigns it, and every command and CloseIfNotDirty dereference
    /// it, so SetParameter must run before any of them.
    /// </summary>
    private AssetUpdateViewModel assetUpdateViewModel = null!;

    [Reactive]
    private string title = AppResources.UpdateAsset;

    [Reactive]
    private bool shouldDisplayBackIcon;

    public IFormFileManager FormFileManager { get; }

    public IFileManager FileManager { get; }

    public ICustomFieldFileManager CustomFieldFileManager { get; }

    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

    public IAutoCompleteProvider AutoCompleteProvider { get; }

    [Reactive]
    private AssetUpdateModel model = null!;

    [Reactive]
    private bool hasRestrictedFields;

    /// <summary>
    /// Built on every read by putting the lowercased, culture-invariant asset resource into the
    /// EntityCannotBeUpdated format string.
    /// </summary>
    public string RestrictedFieldsText => string.Format(AppResources.EntityCannotBeUpdated, AppResources.Asset.ToLowerInvariant());

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> TryCloseCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteEffectiveTimeCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayLocationsCommand { get; }

    public AssetUpdateFormViewModel(
        IViewModelNavigator navigator,
        IAssetActionManager assetActionManager,
        IAnalyticsManager analyticsManager,
        IDataActionExecutor dataActionExecutor,
        IEventBus eventBus,
        IFormFileManager formFileManager,
        IFileManager fileManager,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider)
        : base(navigator, eventBus)
    {
        this.assetActionManager = assetActionManager ?? throw new ArgumentNullException(nameof(assetActionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        FormFileManager = formFileManager ?? throw new ArgumentNullException(nameof(formFileManager));
        FileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));

        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ct => DoSaveAsync(ct)));
        TryCloseCommand = ReactiveCommand.Create(DoTryClose);
        DeleteEffectiveTimeCommand = ReactiveCommand.Create(DoDeleteEffectiveTime);
        DisplayLocationsCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(ct => DoDisplayLocationsAsync(ct)));
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        Model = parameter.Model;
        assetUpdateViewModel = parameter.AssetUpdateViewModel;
        // Back-reference that lets the host reach this form instance.
        assetUpdateViewModel.AssetUpdateFormViewModel = this;
        // The back icon shows only when the host reports that it can go back.
        ShouldDisplayBackIcon = parameter.AssetUpdateViewModel.CanGoBack;
        // A null CustomFieldsModel counts as having no restricted fields.
        HasRestrictedFields = Model.CustomFieldsModel?.HasRestrictedFields ?? false;

        // With a transition, the title becomes the transition name, a space and the asset
        // resource, e.g. "Retire" + ' ' + "Asset" gives "Retire Asset". Without one, the default
        // UpdateAsset title stays.
        if (Model.Transition != null)
        {
            Title = Model.Transition.Name + ' '
                + AppResources.Asset;
        }

        // The host title is set in both cases, so the two views show the same text.
        assetUpdateViewModel.Title = Title;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        Model.SetCustomFieldsModel();
        return Task.CompletedTask;
    }

    public void CloseIfNotDirty(bool overrideCheck)
    {
        // Both calls are fire-and-forget, so this returns before the host has finished closing.
        // overrideCheck is passed through to the host unchanged.
        analyticsManager.Add(GetType(), "AssetUpdateFormViewTryClose", nameof(CloseIfNotDirty)).RunAndForget();
        assetUpdateViewModel.CloseIfNotDirty(null, overrideCheck).RunAndForget();
    }

    private async Task DoSaveAsync(CancellationToken ct)
    {
        await analyticsManager.Add(GetType(), "AssetUpdateFormViewSave", nameof(DoSaveAsync), AnalyticsEventProperties.WithId(Model.AssetSyncId, "SyncId"));

        // Errors from an earlier attempt are cleared first, so only the current validation result
        // is shown.
        Model.ResetErrors();
        Model.Sanitize();

        // Validation runs inside the executor's data context, and the outer token is replaced by
        // the one the executor supplies.
        var errors = await dataActionExecutor.Run(
            async (dc, ct2) => await Model.ValidateModelAsync(dc, false, ct2), ct);

        // Any error stops the save and nothing closes the form, so the user can correct the
        // fields.
        if (errors.Any())
        {
            return;
        }

        // A transition is saved even when no field changed. An unmodified model with no transition
        // does nothing, and the form stays open.
        if (Model.IsModified || Model.Transition != null)
        {
            AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);
            await assetActionManager.CreateAssetUpdate(Model, ct);
            // True is passed because the changes were just saved and should not trigger the dirty
            // check.
            CloseIfNotDirty(true);
        }
    }

    private void DoTryClose()
    {
        CloseIfNotDirty(false);
    }

    private void DoDeleteEffectiveTime()
    {
        EventBus.PostAnalyticsEvent(GetType(), "AssetUpdateFormViewDeleteEffectiveTime", nameof(DoDeleteEffectiveTime), AnalyticsEventProperties.WithId(Model.AssetSyncId, "SyncId")).RunAndForget();
        // Clearing the effective time changes the model. The analytics post before it is not
        // awaited.
        Model.EffectiveTime = null;
    }

    private async Task DoDisplayLocationsAsync(CancellationToken ct)
    {
        await analyticsManager.Add(GetType(), "AssetUpdateFormViewShowLocations", nameof(DoDisplayLocationsAsync), AnalyticsEventProperties.WithId(Model.AssetSyncId, "SyncId"));

        // The picker lives in the host. It receives this form's model and writes the chosen
        // location into it.
        await dataActionExecutor.Run(
            (dc, ct2) => assetUpdateViewModel.ShowLocationsListAsync(dc, Model, ct2), ct);
    }

    /// <summary>
    /// Both members are required, so SetParameter can dereference them without null checks.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public required AssetUpdateModel Model { get; init; }

        public required AssetUpdateViewModel AssetUpdateViewModel { get; init; }
    }
}
