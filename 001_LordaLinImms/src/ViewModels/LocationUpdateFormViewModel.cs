/*
 * Edits a location through a model and an owning LocationUpdateViewModel, both received through
 * SetParameter. SetParameter must run before SaveCommand or CloseCommand, since both use the model
 * and the owner stored there. Saving records an analytics event, sanitizes the model and runs a
 * data action. That action validates the model, stores autocomplete suggestions and edits the
 * location only if the model changed, then closes. Closing hands the dirty check to the owner and,
 * on Android phones, also closes this form through the navigator.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class LocationUpdateFormViewModel : ViewModelWithBackStack<LocationUpdateFormViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly ILocationActionManager locationActionManager;
    private readonly IAnalyticsManager analyticsManager;

    /// <summary>
    /// Stays null until SetParameter assigns it, so the save and close paths depend on SetParameter
    /// having run first.
    /// </summary>
    private LocationUpdateViewModel locationUpdateViewModel = null!;

    [Reactive]
    private LocationUpdateModel model = null!;

    [Reactive]
    private bool hasRestrictedFields;

    public ICustomFieldFileManager CustomFieldFileManager { get; }

    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }

    public IAutoCompleteProvider AutoCompleteProvider { get; }

    /// <summary>
    /// Fills the resource format string with the lower-cased location label to build the
    /// restricted-fields message.
    /// </summary>
    public string RestrictedFieldsText => string.Format(AppResources.EntityCannotBeUpdated, AppResources.Location.ToLowerInvariant());

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<bool, Unit> CloseCommand { get; }

    [Reactive]
    private string title = AppResources.CreateLocation;

    public LocationUpdateFormViewModel(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        ILocationActionManager locationActionManager,
        IAnalyticsManager analyticsManager)
        : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.locationActionManager = locationActionManager ?? throw new ArgumentNullException(nameof(locationActionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        // Save runs SaveAsync through FuncDecorator.SynchronizedTaskNoWait, while Close takes a
        // bool that is passed on as the override flag.
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(SaveAsync));
        CloseCommand = ReactiveCommand.Create<bool>(CloseIfNotDirty);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        Model = parameter.Model;

        locationUpdateViewModel = parameter.LocationUpdateViewModel;
        // Sets a back-reference so the owner and the form reach each other, since the owner holds
        // the model's dirty state and closing logic.
        locationUpdateViewModel.LocationUpdateFormViewModel = this;

        Title = Model.GetFormTitle;
        // A model without custom fields counts as having no restricted fields.
        HasRestrictedFields = Model.CustomFieldsModel?.HasRestrictedFields ?? false;
    }

    private async Task SaveAsync(CancellationToken ct = default)
    {
        // The analytics event records the location's sync id before any validation, so failed
        // saves are logged too.
        await analyticsManager.Add(GetType(), "SaveLocation", "SaveAsync", AnalyticsEventProperties.WithId(Model.LocationSyncId, "SyncId"));

        Model.Sanitize();

        await dataActionExecutor.Run(async (dc, ct) =>
        {
            // Any validation result stops the save here, leaving the form open and skipping the
            // edit and the close.
            if ((await Model.ValidateModelAsync(dc, ct)).Any())
                return;

            AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);

            // An unmodified model skips the database edit but still falls through to the close
            // below.
            if (Model.IsModified)
                await locationActionManager.EditLocation(dc, Model, ct);

            // Passes true as the override flag, whereas CloseCommand forwards the caller's value.
            CloseIfNotDirty(true);
        }, DisposeToken);
    }

    /// <summary>
    /// Passes the owner a callback that closes this form only on Android phones, and neither the
    /// owner call nor the navigator close is awaited.
    /// </summary>
    private void CloseIfNotDirty(bool overrideCheck) => locationUpdateViewModel.CloseIfNotDirty(() =>
    {
        if (AppDeviceIdiom.IsAndroidPhone)
            Navigator.Close(this).RunAndForget();
    }, overrideCheck, DisposeToken).RunAndForget();

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public LocationUpdateModel Model { get; init; } = null!;

        public LocationUpdateViewModel LocationUpdateViewModel { get; init; } = null!;
    }
}
