using System.Collections.Immutable;
using System.Reactive;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using ReactiveUI.SourceGenerators;
using DataContext = LordaLin.Imms.Data.DataContext;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// ViewModel for managing a bulk action, including its associated entity, metadata, and user interface state.
/// </summary>
public sealed partial class BulkActionViewModel : ViewModelWithBackStack<BulkActionViewModel.Parameter>
{
    private readonly IHasUserSession hasUserSession;
    private readonly IFileManager fileManager;
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IDeviceBulkActionManager deviceBulkActionManager;
    private readonly IBulkActionFormManager bulkActionFormManager;

    private bool initialized;

    private BulkActionEntity entity;
    private BaseBulkActionModel model = null!;
    private BulkActionUpdateDetailsModel? bulkActionUpdateDetailsModel;
    private HashSet<long> ids = new();

    /// <summary>
    /// Selections larger than this count always open the update details view, even when no state
    /// needs a reason or a release date.
    /// </summary>
    private const int ShowDescriptionItemCount = 25;

    [Reactive]
    private string title = null!;

    /// <summary>
    /// Initializes a new instance of the <see cref="BulkActionViewModel"/> class.
    /// </summary>
    /// <param name="hasUserSession">The user session, which must not be null.</param>
    /// <param name="fileManager">The file manager, which must not be null.</param>
    /// <param name="dataActionExecutor">The data action executor, which must not be null.</param>
    /// <param name="navigator">The view model navigator, which must not be null.</param>
    /// <param name="deviceBulkActionManager">The device bulk action manager, which must not be null.</param>
    /// <param name="bulkActionFormManager">The bulk action form manager, which must not be null.</param>
    public BulkActionViewModel(
        IHasUserSession hasUserSession,
        IFileManager fileManager,
        IDataActionExecutor dataActionExecutor,
        IViewModelNavigator navigator,
        IDeviceBulkActionManager deviceBulkActionManager,
        IBulkActionFormManager bulkActionFormManager
    )
        : base(navigator)
    {
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.deviceBulkActionManager = deviceBulkActionManager ??
            throw new ArgumentNullException(nameof(deviceBulkActionManager));
        this.bulkActionFormManager = bulkActionFormManager ??
            throw new ArgumentNullException(nameof(bulkActionFormManager));
    }

    /// <summary>
    /// Represents the parameters required for bulk action operations.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        /// <summary>
        /// Gets the type of entity associated with the bulk action.
        /// </summary>
        public BulkActionEntity Entity { get; init; }

        /// <summary>
        /// Gets the collection of unique identifiers associated with the bulk action.
        /// </summary>
        public HashSet<long> Ids { get; init; } = new();
    }

    /// <summary>
    /// Sets the parameter for the bulk action operation.
    /// </summary>
    /// <remarks>This method extracts relevant properties from the provided <paramref name="parameter"/> instance
    /// and assigns them to the corresponding fields for internal use. Ensure that <paramref name="parameter"/> is not
    /// null and contains valid values for the expected properties.</remarks>
    /// <param name="parameter">The parameter containing configuration data for the bulk action. Cannot be null.</param>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        entity = parameter.Entity;
        // The set is used by reference and is not copied, so the caller's set becomes the device
        // id list passed to the load action.
        ids = parameter.Ids;
    }

    /// <summary>
    /// Releases all resources used by the current instance of the class.
    /// </summary>
    /// <remarks>Call this method when the instance is no longer needed to free unmanaged resources and perform
    /// other cleanup operations. After calling <see cref="Dispose"/>, the instance should not be used.</remarks>
    public override void Dispose()
    {
        // Both models are owned by this view model and are disposed with it. Either one can still
        // be unset if initialization or the flow stopped early.
        bulkActionUpdateDetailsModel?.Dispose();
        model?.Dispose();

        base.Dispose();
    }

    /// <summary>
    /// Asynchronously initializes the view model for use.
    /// </summary>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous initialization operation.</returns>
    public override Task Initialize(CancellationToken ct = default) => dataActionExecutor
        .Run(InitializeViewModelAsync, ct);

    /// <summary>
    /// Closes the current window or navigates back to the previous view, depending on the navigation state.
    /// </summary>
    /// <remarks>If back navigation is available, this method invokes the command to return to the previous
    /// view. Otherwise, it closes the current window.</remarks>
    /// <param name="ct">A cancellation token that can be used to cancel the close operation.</param>
    /// <returns>A task that represents the asynchronous close operation.</returns>
    public Task CloseWindow(CancellationToken ct = default)
    {
        // When there is no page to go back to, the view is closed outright. Otherwise the back
        // command runs and the returned task completes at once, without waiting for the navigation
        // to finish.
        if (!CanGoBack)
            return Navigator.Close(this, ct: ct);

        GoBackCommand.InvokeCommand();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles actions to perform after the view has been created.
    /// </summary>
    /// <param name="flags">
    /// Bit flags describing the lifecycle state of the view at the moment
    /// <see cref="ViewModelBase.OnViewCreated"/> is invoked. Multiple flags can be combined.
    /// </param>
    protected override void OnViewCreated(ViewStateFlags flags)
    {
        base.OnViewCreated(flags);

        // This runs only once per instance. Later view creations must not open the device list
        // again.
        if (initialized)
            return;

        // For devices, the list view opens without waiting for it. ReturnExisting reuses a list
        // that is already open, so no second copy is stacked.
        if (model is DeviceBulkActionModel deviceBulkActionModel)
        {
            var parameter = new DeviceBulkActionListViewModel.Parameter
            {
                Model = deviceBulkActionModel,
                BulkActionViewModel = this,
                BackStack = AppDeviceIdiom.IsAndroidPhone
                    ? ToBackStack()
                    : ImmutableStack<ViewModelBackStackEntry>.Empty,
            };

            Navigator
                .Navigate<DeviceBulkActionListViewModel, DeviceBulkActionListViewModel.Parameter>(
                    parameter,
                    ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.ReturnExisting)
                )
                .RunAndForget();
        }

        initialized = true;
    }

    /// <summary>
    /// Displays a dialog to show exceptions if they exist, allowing the user to make changes to the selected entities
    /// before proceeding with the bulk action.
    /// </summary>
    /// <remarks>This method is typically used in scenarios where user input is required to resolve exceptions
    /// before finalizing a bulk operation. If the user cancels the dialog, the operation will not proceed.</remarks>
    /// <typeparam name="TParameter">The type of the view model's navigation parameter.</typeparam>
    /// <param name="viewModel">The view model representing the bulk action, containing information about the operation to be performed.</param>
    /// <param name="title">The title to be displayed for the exception dialog, providing context to the user about the action.</param>
    /// <param name="selectAllTitle">The title to be used for the 'Select All' action in the exception dialog, allowing users to easily select all entities with exceptions.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the operation if needed, ensuring responsiveness.</param>
    public async Task ShowExceptionsIfNeeded<TParameter>(
        ViewModelWithBackStack<TParameter> viewModel,
        string title,
        string selectAllTitle,
        CancellationToken ct = default
    )
        where TParameter : IHasViewModelBackStack
    {
        // Device models compute their transition and status dependency exceptions only at this
        // point, so they have to be built before ExceptionModels is read below.
        if (model is DeviceBulkActionModel deviceBulkActionModel)
            await deviceBulkActionModel.BuildTransitionStatusDependencyExceptionsAsync(ct);
        // The exception dialog opens only when at least one item is flagged. Otherwise the flow
        // goes straight to the custom field selection step.
        if (model?.ExceptionModels is not null && model.ExceptionModels.Any())
        {
            var parameter = new BulkActionExceptionListViewModel.Parameter
            {
                EntityCount = model.AvailableEntityCount,
                ActionTitle = title,
                SelectAllTitle = selectAllTitle,
                ExceptionModels = model.ExceptionModels,
                BackStack = viewModel.ToBackStack(),
            };
            var viewModelResult = await Navigator.Navigate<BulkActionExceptionListViewModel, BulkActionExceptionListViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            // A null result from navigation or from the dialog means the user cancelled, and the
            // whole chain stops here. None of the later steps run and nothing is saved.
            if (viewModelResult is null)
                return;

            var showOriginalList = await viewModelResult.Result;
            if (showOriginalList is null)
                return;

            // Drops every item that was flagged as an exception, then adds back only the ids the
            // exception dialog returned. This is a set, so an id that is both kept and returned
            // appears once. Example: with 10 ids to update, 3 flagged and 1 of those returned, 8
            // ids remain.
            model.EntityIdsToUpdate = model.EntityIdsToUpdate
                .Except(model.ExceptionModels.Select(it => it.EntityId))
                .Union(showOriginalList)
                .ToHashSet();
        }

        // Each step ends by calling the next one: exceptions, custom field selection, custom
        // fields, update details, task preconditions and then save. A cancel at any step ends the
        // chain without saving.
        await ShowCustomFieldSelectionIfNeeded(viewModel, ct);
    }

    /// <summary>
    /// Asynchronously initializes the view model using the specified data context and cancellation token.
    /// </summary>
    /// <remarks>This method should be called before using any other functionality of the view model. It throws
    /// an exception if the operation is cancelled via the provided cancellation token.</remarks>
    /// <param name="dc">The data context to be used for data operations during initialization. Cannot be null.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the asynchronous initialization operation.</param>
    async Task InitializeViewModelAsync(DataContext dc, CancellationToken ct)
    {
        // Stops before any loading starts if cancellation has already been requested.
        ct.ThrowIfCancellationRequested();

        switch (entity)
        {
            case BulkActionEntity.Device:
                // The action runs on a worker thread while a progress message is shown.
                // Cancellation is passed to both of them.
                model = await Task.Run(() => new GetDeviceBulkActionModelAction(hasUserSession, fileManager,
                        dataActionExecutor, Logging.GetLogger<GetDeviceBulkActionModelAction>()) { DeviceIds = ids }.Execute(dc, ct), ct)
                    .WithProgressMessage(Navigator, AppResources.LoadingActions, ct: ct);
                break;
            // No model is loaded for the Case entity, and the later steps check for a null model
            // before they use it.
            case BulkActionEntity.Case:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(entity), entity, null);
        }
    }

    /// <summary>
    /// Displays the custom field selection view if required by the current model.
    /// </summary>
    /// <typeparam name="TParameter">The type of the navigation parameter implementing <see cref="IHasViewModelBackStack"/>.</typeparam>
    /// <param name="viewModel">The current view model with back stack navigation.</param>
    /// <param name="ct">A cancellation token to cancel the operation if needed.</param>
    async Task ShowCustomFieldSelectionIfNeeded<TParameter>(
        ViewModelWithBackStack<TParameter> viewModel,
        CancellationToken ct
    )
        where TParameter : IHasViewModelBackStack
    {
        // With no model there is nothing to select, so the flow skips ahead to the custom fields
        // step, which also handles a null model.
        if (model is null)
        {
            await ShowCustomFieldsIfNeeded(ct);
            return;
        }

        // The custom field attributes have to be built before CustomFieldsModel is checked. The
        // selection view is shown only for update actions.
        await model.BuildCustomFieldAttributesAsync();
        if (model.CustomFieldsModel is not null && model.IsUpdate)
        {
            var parameter = new BulkActionCustomFieldSelectionViewModel.Parameter
            {
                Model = model,
                BackStack = viewModel.ToBackStack(),
            };
            var viewModelResult = await Navigator.Navigate<BulkActionCustomFieldSelectionViewModel, BulkActionCustomFieldSelectionViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            if (viewModelResult is null)
                return;

            var customFieldsModel = await viewModelResult.Result;
            if (customFieldsModel is null)
                return;
            // The edited model returned by the view replaces the current one, so the later steps
            // see the user's choices.
            model.CustomFieldsModel = customFieldsModel;
        }

        await ShowCustomFieldsIfNeeded(ct);
    }

    /// <summary>
    /// Displays the custom fields view if the model contains custom fields.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the operation.</param>
    async Task ShowCustomFieldsIfNeeded(CancellationToken ct)
    {
        // This step is skipped when there are no custom fields. The flow still continues to the
        // update details step.
        if (model?.CustomFieldsModel is not null)
        {
            var parameter = new BulkActionCustomFieldsViewModel.Parameter
            {
                Model = model,
                BulkActionViewModel = this,
                BackStack = AppDeviceIdiom.IsAndroidPhone
                    ? ToBackStack()
                    : ImmutableStack<ViewModelBackStackEntry>.Empty,
            };
            var viewModelResult = await Navigator.Navigate<BulkActionCustomFieldsViewModel, BulkActionCustomFieldsViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            if (viewModelResult is null)
                return;

            var customFieldsModel = await viewModelResult.Result;
            if (customFieldsModel is null)
                return;
            model.CustomFieldsModel = customFieldsModel;
        }

        await ShowUpdateDetailsIfNeeded(ct);
    }

    /// <summary>
    /// Displays update details if required by the current model, navigating to the update details view.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the operation if needed.</param>
    async Task ShowUpdateDetailsIfNeeded(CancellationToken ct)
    {
        if (model is null)
        {
            await ShowTaskPreconditionsIfNeeded(ct);
            return;
        }

        // The preconditions have to be built before they are read, because they decide
        // HasTaskPreconditions and ShowFormMenu below.
        await model.BuildTaskPreconditionsAsync(ct);
        // Update details are gathered only for actions that are not updates. For updates, the
        // custom field steps have already taken the input.
        if (!model.IsUpdate)
        {
            var statuses = model.GetTargetStates();
            var itemCount = model.EntityModelsToUpdate.Count;
            bulkActionUpdateDetailsModel = new BulkActionUpdateDetailsModel
            {
                Entity = entity,
                ActivityType = GetActivityType(),
                ItemCount = itemCount,
                HasTaskPreconditions = model.TaskPreconditionsModel is not null,
                ShowFormMenu = model.TaskPreconditionsModel is null && model.AreFormsAvailable(),
                States = statuses,
            };
            // The details view is shown only when some target state needs a reason or a release
            // date, or when more than 25 items are being changed. Otherwise the details are filled
            // in automatically with a generated description.
            if (statuses.Any(it => it.RequiresReason) || statuses.Any(it => it.RequiresReleaseDate) ||
                itemCount > ShowDescriptionItemCount)
            {
                var parameter = new BulkActionUpdateDetailsViewModel.Parameter
                {
                    Model = bulkActionUpdateDetailsModel,
                    BulkActionViewModel = this,
                    BackStack = AppDeviceIdiom.IsAndroidPhone
                        ? ToBackStack()
                        : ImmutableStack<ViewModelBackStackEntry>.Empty,
                };
                var viewModelResult = await Navigator.Navigate<BulkActionUpdateDetailsViewModel, BulkActionUpdateDetailsViewModel.Parameter>(parameter,
                    ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
                if (viewModelResult is null)
                    return;

                var updateDetails = await viewModelResult.Result;
                if (updateDetails is null)
                    return;
                model.UpdateDetailsModel = updateDetails;
                model.TaskResult = updateDetails.TaskResult;
            }
            else
            {
                bulkActionUpdateDetailsModel.Description = AppResources.BulkUpdateAutomaticDescription;
                model.UpdateDetailsModel = bulkActionUpdateDetailsModel;
                // When the details are filled in automatically, the task result is chosen here. If
                // forms can be offered, the result opens a form. Otherwise a device task
                // completion opens the task, and anything else is only saved.
                model.TaskResult = bulkActionUpdateDetailsModel.ShowFormMenu
                    ? BulkActionTaskResult.SaveOpenForm
                    : bulkActionUpdateDetailsModel.ActivityType == BulkActionActivityType.DeviceTaskCompletion
                        ? BulkActionTaskResult.Complete
                        : BulkActionTaskResult.Save;
            }
        }

        await ShowTaskPreconditionsIfNeeded(ct);
    }

    /// <summary>
    /// Displays the task preconditions view if needed before proceeding with the bulk action.
    /// </summary>
    /// <param name="ct">A cancellation token to cancel the operation if needed.</param>
    async Task ShowTaskPreconditionsIfNeeded(CancellationToken ct)
    {
        if (model?.TaskPreconditionsModel is not null)
        {
            var parameter = new BulkActionTaskPreconditionsViewModel.Parameter
            {
                Model = model.TaskPreconditionsModel,
                BulkActionViewModel = this,
                BackStack = AppDeviceIdiom.IsAndroidPhone ? ToBackStack() : ImmutableStack<ViewModelBackStackEntry>.Empty,
            };
            var viewModelResult = await Navigator.Navigate<BulkActionTaskPreconditionsViewModel, BulkActionTaskPreconditionsViewModel.Parameter>(parameter,
                ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
            if (viewModelResult is null)
                return;

            var taskPreconditions = await viewModelResult.Result;
            if (taskPreconditions is null)
                return;
            model.TaskPreconditionsModel = taskPreconditions;
            // The task result from the preconditions step replaces any result chosen during the
            // update details step.
            model.TaskResult = taskPreconditions.TaskResult;
        }

        await SaveAsync(ct);
    }

    /// <summary>
    /// Asynchronously saves the current state by invoking the appropriate save action based on the associated entity
    /// type.
    /// </summary>
    /// <param name="ct">A cancellation token that can be used to cancel the save operation before its completion.</param>
    async Task SaveAsync(CancellationToken ct)
    {
        switch (entity)
        {
            case BulkActionEntity.Device:
                // This cast holds only because the Device case of initialization always assigns a
                // DeviceBulkActionModel.
                await deviceBulkActionManager.CreateUpdates((DeviceBulkActionModel)model, ct);
                // The window is closed after the updates have been created but before the forms
                // open. The forms are shown only when the chosen task result asks for them.
                await CloseWindow(ct);
                if (model.TaskResult == BulkActionTaskResult.SaveOpenForm)
                    await bulkActionFormManager.DisplayForms(model, ct);
                break;
            // Initialization leaves the model unset for the Case entity, so this branch only
            // closes the window and saves nothing.
            case BulkActionEntity.Case:
                await CloseWindow(ct);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(entity));
        }
    }

    /// <summary>
    /// Gets the type of bulk action activity to perform based on the current state of the model.
    /// </summary>
    /// <returns>A BulkActionActivityType value indicating the selected activity type. For devices, returns DeviceTransition
    /// if a selected transition name is present; otherwise, returns DeviceTaskCompletion if a selected task template identifier
    /// is set; otherwise, returns DeviceUpdate. For cases, returns CaseTransition if a selected transition name is
    /// present; otherwise, returns CaseUpdate.</returns>
    BulkActionActivityType GetActivityType() =>
        entity switch
        {
            BulkActionEntity.Device => (model.SelectedTransitionName is not null
                ? BulkActionActivityType.DeviceTransition
                : model.SelectedTaskTemplateId is not null
                    ? BulkActionActivityType.DeviceTaskCompletion
                    : BulkActionActivityType.DeviceUpdate),
            BulkActionEntity.Case => (!string.IsNullOrWhiteSpace(model.SelectedTransitionName)
                ? BulkActionActivityType.CaseTransition
                : BulkActionActivityType.CaseUpdate),
            _ => throw new ArgumentOutOfRangeException(nameof(entity)),
        };
}
