/*
 * Shows a bulk-action model's custom fields for editing and hands the edited fields back through
 * Result once they pass validation. The caller supplies the model and the owning
 * BulkActionViewModel through SetParameter, which has to run before activation because OnActivated
 * reads Model. Saving sanitizes the model, validates every entity that will be updated through the
 * data action executor, and then either publishes error messages or persists autocomplete
 * suggestions and completes Result. Closing the window goes through the owning bulk action view
 * model, and the dirty check reads the custom fields model's change flag.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class BulkActionCustomFieldsViewModel : FormViewModelWithLockableSaveButton<BulkActionCustomFieldsViewModel.Parameter>, ICloseIfDirtyViewModel
{
    /// <summary>
    /// RunContinuationsAsynchronously stops code awaiting Result from running inline inside
    /// DoSaveAsync at the moment the result is set.
    /// </summary>
    private readonly TaskCompletionSource<EntityCustomFieldsModel> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly IDataActionExecutor dataActionExecutor;
    /// <summary>
    /// Taken from the parameter; DoCloseWindow calls through it, so it must be set before any close
    /// is attempted.
    /// </summary>
    private BulkActionViewModel bulkActionViewModel;

    [Reactive] private BaseBulkActionModel model;
    [Reactive] private string saveButtonText;

    public SourceList<string> ErrorMessages { get; } = new();
    public ICustomFieldFileManager CustomFieldFileManager { get; }
    public ITimeZoneOffsetProvider TimeZoneOffsetProvider { get; }
    public IAutoCompleteProvider AutoCompleteProvider { get; }
    public Task<EntityCustomFieldsModel> Result => result.Task;
    public ReactiveCommand<Unit, Unit> ShowEntitiesCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public BulkActionCustomFieldsViewModel(IViewModelNavigator navigator,
                                           ICustomFieldFileManager customFieldFileManager,
                                           ITimeZoneOffsetProvider timeZoneOffsetProvider,
                                           IAutoCompleteProvider autoCompleteProvider,
                                           IAnalyticsManager analyticsManager,
                                           IMessagePresenter messagePresenter,
                                           IDataActionExecutor dataActionExecutor,
                                           IEventBus eventBus)
        : base(navigator, analyticsManager, messagePresenter, eventBus)
    {
        CustomFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        TimeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
        AutoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException((nameof(dataActionExecutor)));

        ShowEntitiesCommand = ReactiveCommand.CreateFromTask(DoShowEntitiesAsync);
        // The cast turns the method group into a delegate so the SynchronizedTaskNoWait extension
        // method can be called on it.
        SaveCommand = ReactiveCommand.CreateFromTask(((Func<CancellationToken, Task>)DoSaveAsync).SynchronizedTaskNoWait());

        // Memory snapshots debugging
        eventBus.Post(new LogMemoryEvent()).RunAndForget();
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // Conditional-field tracking is tied to this activation's disposables, so it stops when
        // the view deactivates and starts again on the next activation.
        Model.CustomFieldsModel.TrackConditionalFields().DisposeWith(disposables);

        // An update labels the button Save; any other bulk action labels it Continue.
        SaveButtonText = Model.IsUpdate
                                       ? AppResources.Save
                                       : AppResources.Continue;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        bulkActionViewModel = parameter.BulkActionViewModel;
        Model = parameter.Model;
    }

    protected override bool IsFormDirty()
    {
        // Only changes recorded in the custom fields model count as dirty for the close-if-dirty
        // check.
        return Model.CustomFieldsModel.HasChanges;
    }

    protected override Task DoCloseWindow(CancellationToken ct = default)
    {
        return bulkActionViewModel.CloseWindow(ct);
    }

    private async Task DoShowEntitiesAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "BulkActionCustomFieldsViewShowEntities");

        // The options allow another BulkActionEntityViewModel to open even if one is already
        // shown, and this view's back stack travels with the parameter.
        var options = ViewPresenterOptionsProvider.GetOptions(tag: "NavigationProxy", duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow);
        await Navigator.Navigate<BulkActionEntityViewModel, BulkActionEntityViewModel.Parameter>(
            new BulkActionEntityViewModel.Parameter
            {
                EntityModels = Model.EntityModelsToUpdate,
                BackStack = ToBackStack()
            },
            options,
            ct);
    }

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        await AnalyticsManager.Add(GetType(), "BulkActionCustomFieldsViewSave");

        // Sanitizing first means validation and the returned model both see the sanitized values.
        Model.Sanitize();

        // Validate all entities that will be updated
        var errorMessages = (await dataActionExecutor.Run((dc, token) => Model.ValidateCustomFieldsModelAsync(dc, token), ct)).ToArray();
        // Any validation error stops the save: the messages go to ErrorMessages, Result stays
        // pending, and the user can correct the fields and save again.
        if (errorMessages.Any())
        {
            ErrorMessages.Set(errorMessages);
            return;
        }

        // Add or update suggestions in custom field types
        AutoCompleteProvider.PersistSuggestions(groupTypeMap: Model.CustomFieldsModel?.GroupTypeMap);

        // TrySetResult means a later successful save leaves the first result in place instead of
        // throwing.
        result.TrySetResult(Model.CustomFieldsModel);
    }

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public BaseBulkActionModel Model { get; init; }
        public BulkActionViewModel BulkActionViewModel { get; init; }
    }
}
