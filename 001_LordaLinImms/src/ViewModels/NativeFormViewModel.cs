/*
 * Two view models are defined here. NativeFormViewModel drives a multi-page custom-field form.
 * SetParameter builds one page view model per page group, and OnActivated then subscribes to every
 * custom field so that a change recomputes choice-driven visibility and arms auto-save. Saving is
 * routed by task status through model validation. Clear and copy-from-previous swap in a new Model
 * and rerun FinalizeForm to rewire it. NavigationPhoneViewModel pairs an attached navigation view
 * model with the shared MainViewModel and hides the drawer whenever the navigation point changes.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// NativeFormViewModel represents the view model for native contractor forms.
/// </summary>
public sealed class NativeFormViewModel : TaskFormViewModel
{
    private readonly ICustomFieldFileManager customFieldFileManager;
    private readonly ITimeZoneOffsetProvider timeZoneOffsetProvider;
    /// <summary>
    /// Holds the CompositeDisposable of the current activation, so subscriptions that ActivateModel
    /// creates are torn down with that activation. It is null until OnActivated has run.
    /// </summary>
    private CompositeDisposable? disposables;

    protected override TimeSpan AutoSaveInitialBuffer => TimeSpan.FromSeconds(5);

    /// <summary>
    /// This is a hard cast, so it throws InvalidCastException if Model is any other model type.
    /// </summary>
    private EntityNativeFormModel NativeFormModel => (EntityNativeFormModel)Model;

    public SourceList<string> ErrorMessages { get; } = new();

    /// <summary>
    /// Holds one entry per PageGroupMap entry, in map order and each created with its index. It is
    /// filled by SetParameter, which must therefore run before activation.
    /// </summary>
    public IList<NativeFormPageViewModel> PageViewModels { get; } = new List<NativeFormPageViewModel>();

    /// <summary>
    /// Holds the subset of PageViewModels whose IsVisible is true, rebuilt wholesale by
    /// UpdateVisiblePages.
    /// </summary>
    public SourceList<NativeFormPageViewModel> VisiblePageViewModels { get; } = new();

    public NativeFormViewModel(
        IViewModelNavigator navigator,
        ICustomFieldFileManager customFieldFileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IEventBus eventBus,
        IFormActionManager formActionManager,
        IAnalyticsManager analyticsManager,
        IFormAutoSaveManager formAutoSaveManager,
        IAutoCompleteProvider autoCompleteProvider,
        IMessagePresenter messagePresenter,
        IBteMissingTorqueCompletionGuard bteMissingTorqueCompletionGuard)
        : base(dataActionExecutor, hasUserSession, eventBus, formActionManager, navigator, analyticsManager, formAutoSaveManager, autoCompleteProvider, messagePresenter, bteMissingTorqueCompletionGuard)
    {
        this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        this.timeZoneOffsetProvider = timeZoneOffsetProvider ?? throw new ArgumentNullException(nameof(timeZoneOffsetProvider));
    }

    public override void Dispose()
    {
        // Pages whose view state is Disappearing are left undisposed, and every other page is
        // disposed. The list is cleared either way.
        PageViewModels.ForAll(it => {
            if ((it as IViewModel)?.Metadata.ViewState is ViewState.Disappearing)
            {
                return;
            }
            it?.Dispose();
        });
        this.PageViewModels.Clear();

        base.Dispose();
    }

    protected override void OnActivated(CompositeDisposable compositeDisposable)
    {
        base.OnActivated(compositeDisposable);

        // This must be captured before ActivateModel, which registers its subscriptions on this
        // field.
        disposables = compositeDisposable;

        // set up group changes
        ActivateModel();

        // update visibility tracking
        foreach (var pageViewModel in this.PageViewModels)
        {
            // WhenAnyValue emits the current value on subscribe, so at activation each of N pages
            // triggers an update pass, giving N+1 passes counting the final call below.
            pageViewModel.WhenAnyValue(vm => vm.IsVisible)
                         .Subscribe(_ => {
                             UpdateVisiblePages();
                             UpdateVisibility();
                         })
                         .DisposeWith(disposables);
        }

        UpdateVisibility();
    }

    protected override void OnDeactivated()
    {
        // Every custom field in every group is deactivated before the base deactivation runs.
        NativeFormModel.GroupTypeMap.Values.SelectMany(it => it)
                       .ForAll(it => it.OnDeactivated());
        base.OnDeactivated();
    }

    protected override bool IsFormDirty()
    {
        return Model.HasChanges;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // set up pages
        foreach (var i in NativeFormModel.PageGroupMap.Select((_, i) => i))
        {
            var viewModel = new NativeFormPageViewModel(NativeFormModel,
                DataActionExecutor, EventBus, Navigator,
                this.customFieldFileManager, this.timeZoneOffsetProvider,
                this.AutoCompleteProvider, DisplayType, i);
            // Each page gets this form's back stack as its own.
            viewModel.SetParameter(new ViewModelBackStackParameter { BackStack = ToBackStack() });
            ((IViewModel)viewModel).Metadata.Reclaimer = _ => { };
            PageViewModels.Add(viewModel);
        }
    }

    protected override async Task SaveFormAsync(DbContext dc, TaskStatus taskStatus, CancellationToken ct = default)
    {
        // Sanitize runs for every status except the enum's default value.
        if (taskStatus != default)
        {
            Model.Sanitize();
        }
        switch (taskStatus)
        {
            // just save
            case TaskStatus.Open:
                // Open bypasses the base save and only awaits ResetFormAsync.
                await ResetFormAsync(ct);
                return;
            // validate before completing
            case TaskStatus.InProgress:
                // Validation here skips required-field checks. Any returned error cancels the save
                // and calls SetCanSave(true), so saving stays available for another try.
                if ((await NativeFormModel.ValidateModelAsync(dc, checkRequired: false, ct)).Any())
                {
                    SetCanSave(true);
                }
                else
                {
                    await base.SaveFormAsync(dc, taskStatus, ct);
                }
                return;
            case TaskStatus.Completed:
                // skip validation if COMPLETED with FAIL result
                if (Model.Result != FormResult.Fail)
                {
                    // Completing with a result other than Fail validates with required fields
                    // included. A Fail result goes straight to the base save, unvalidated.
                    if ((await NativeFormModel.ValidateModelAsync(dc, checkRequired: true, ct)).Any())
                    {
                        SetCanSave(true);
                    }
                    else
                    {
                        await base.SaveFormAsync(dc, taskStatus, ct);
                    }
                }
                else
                {
                    await base.SaveFormAsync(dc, taskStatus, ct);
                }
                return;
            // Any other status is saved by the base without model validation.
            default:
                await base.SaveFormAsync(dc, taskStatus, ct);
                return;
        }
    }

    protected override async Task ClearFormAsync(CancellationToken ct = default)
    {
        // If the user declines, nothing is changed.
        if (!await ClearFormConfirmAsync(ct))
        {
            return;
        }
        // A null model means the task is no longer available. The user is told to refresh, and the
        // current Model is kept.
        var model = await DataActionExecutor.Run((dc, ct) => FormManager.GetModelWithDataRemovedAsync(dc, Model, ct), ct);
        if (model == null)
        {
            await MessagePresenter.Present(AppResources.TaskIsNotAvailablePleaseRefresh, false, null, null,
                ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.Allow), ct);
            return;
        }
        // The order matters here: replace Model, rewire it through FinalizeForm, and only then let
        // the base finish clearing.
        Model = model;
        FinalizeForm();
        await base.ClearFormAsync(ct);
    }

    protected override async Task CopyFromPreviousAsync(CancellationToken ct = default)
    {
        if (!await CopyFromPreviousConfirmAsync(ct))
        {
            return;
        }
        // This follows the same pattern as clearing. A null result shows the refresh message and
        // leaves Model untouched.
        var model = await DataActionExecutor.Run((dc, ct) => FormManager.GetFormModelWithDataCopiedAsync(dc, Model, ct), ct);
        if (model == null)
        {
            await MessagePresenter.Present(AppResources.TaskIsNotAvailablePleaseRefresh, false, null, null,
                ViewPresenterOptionsProvider.GetOptions("TaskFormViewModel", null, DuplicateViewModelPolicy.Allow), ct);
            return;
        }
        Model = model;
        FinalizeForm();
        await base.CopyFromPreviousAsync(ct);
    }

    protected override async Task DoCloseWindow(CancellationToken ct = default)
    {
        // auto save for race conditions such as switching to background and being terminated in background, etc.
        if (Model.HasChanges)
        {
            await FormAutoSaveManager.Store(Model, ct);
        }
        await base.DoCloseWindow(ct);
    }

    protected override void PersistSuggestions()
    {
        // The field map of the current model is handed to the auto-complete provider.
        AutoCompleteProvider.PersistSuggestions(((EntityNativeFormModel)this.Model).GroupTypeMap);
    }

    private void FinalizeForm()
    {
        // This relies on disposables already having been set by OnActivated.
        ActivateModel();
        // MUST update the model on pages
        foreach (var pageViewModel in this.PageViewModels)
        {
            pageViewModel.Model = NativeFormModel;
        }
        // Here visibility is recomputed before the visible-page list is rebuilt.
        UpdateVisibility();
        UpdateVisiblePages();
    }

    // This method subscribes to various changes in the model groups and prepares 
    // for auto-save after the model is initialized.
    private void ActivateModel()
    {
        // Each field's ChangedValue stream is collected so the streams can be merged below.
        // SkipWhile drops changes until Model.AutoSaveInitialized is true, and every change after
        // that sets ShouldAutoSave on the main thread.
        List<IObservable<object?>> customFieldChanges = new();
        foreach (var customField in NativeFormModel.GroupTypeMap.Values.SelectMany(it => it))
        {
            // Every field shares this form's activation disposables.
            customField.OnActivated(this.disposables!);
            // CustomField changed
            customField.WhenAnyValue(cf => cf.ChangedValue)
                        .Subscribe(_ => CustomFieldUpdated(customField))
                        .DisposeWith(disposables!);
            customFieldChanges.Add(customField.WhenAnyValue(cf => cf.ChangedValue));
            // keep the field's create-field-case flag in step with the model's setting
            this.WhenAnyValue(vm => vm.Model.IsCreateFieldCaseEnabled)
                .Subscribe(enabled => {
                    // Well-known fields never get the flag. For example, enabled true with
                    // IsWellKnown true yields false. Because the subscription watches the
                    // Model.IsCreateFieldCaseEnabled chain, it fires on subscribe and again when
                    // either Model or its flag changes.
                    customField.IsCreateFieldCaseEnabled = enabled && !customField.IsWellKnown;
                })
                .DisposeWith(disposables!);
        }

        // we activate auto save the first time a model change occurs
        customFieldChanges.Merge().SkipWhile(_ => !Model.AutoSaveInitialized)
                                  .ObserveOn(RxApp.MainThreadScheduler)
                                  .Subscribe(_ => Model.ShouldAutoSave = true)
                                  .DisposeWith(disposables!);
    }

    /// <summary>
    /// Only Choice-typed fields trigger work. A change collects the values of every Choice field
    /// across all groups, not just the changed field.
    /// </summary>
    private void CustomFieldUpdated(CustomField customField)
    {
        if (customField.TypeAttributeModel.Attribute.Datatype != EavDatatype.Choice)
        {
            return;
        }
        // one of the CustomFieldValues changed by selecting a value
        // resulting in the current value becoming visible
        List<CustomFieldValue> choiceValues = NativeFormModel.GroupTypeMap.SelectMany(it => it.Value)
                                                                          .Where(it => it.TypeAttributeModel.Attribute.Datatype == EavDatatype.Choice)
                                                                          .SelectMany(it => it.Values)
                                                                          .ToList();

        // Page groups are updated with the collected choice values before each page recomputes its
        // own visibility.
        PageViewModels.SelectMany(it => it.PageGroups())
                      .ForAll(it => it.UpdateVisibility(choiceValues));
        PageViewModels.ForAll(it => it.UpdateVisibility());
    }

    private void UpdateVisiblePages()
    {
        // The list is refilled with the pages whose IsVisible is true, in PageViewModels order.
        VisiblePageViewModels.Set(PageViewModels.Where(it => it.IsVisible));
    }

    private void UpdateVisibility()
    {
        // Unlike CustomFieldUpdated, this pass uses the values of all fields regardless of
        // datatype.
        CustomField[] customFields = NativeFormModel.GroupTypeMap.Values.SelectMany(it => it).ToArray();
        CustomFieldValue[] customFieldValues = customFields.SelectMany(cf => cf.Values).ToArray();
        // ensure CustomFieldValue are down before evaluating visibility
        NativeFormModel.PageGroupMap.SelectMany(it => it)
                                    .ForAll(it => {
                                        it.UpdateVisibility(customFieldValues);
                                        // For each page group, value-driven visibility is applied
                                        // first and field visibility is updated from the group
                                        // type map second.
                                        it.UpdateCustomFieldsVisibility(NativeFormModel.GroupTypeMap);
                                    });

        PageViewModels.ForAll(it => it.UpdateVisibility());
    }
}

/// <summary>
/// Pairs an attached NavigationViewModel with the app-wide MainViewModel for the phone layout, and
/// listens on the event bus for navigation point changes.
/// </summary>
public sealed class NavigationPhoneViewModel : ViewModelWithBackStack<ViewModelBackStackParameter>
{
    private readonly IEventBus eventBus;

    public NavigationViewModel NavigationViewModel { get; }

    public MainViewModel MainViewModel { get; }

    public ReactiveCommand<Unit, Unit> DisplayCaseFilterCommand => this.MainViewModel.DisplayCaseFilterCommand;

    public NavigationPhoneViewModel(IViewModelNavigator navigator, IEventBus eventBus) : base(navigator)
    {
        this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        NavigationViewModel = this.NewAttached<NavigationViewModel>();
        // The MainViewModel must already be in the view model store. If the store service or the
        // view model is absent, construction throws InvalidOperationException.
        var provider = App.Services.GetService<IViewModelStore>();
        var vm = provider?.OfType<MainViewModel>().FirstOrDefault();
        MainViewModel = vm ?? throw new InvalidOperationException(nameof(MainViewModel));

        // The subscription is made after MainViewModel is assigned, because the handler uses it.
        // Dispose removes the subscription.
        eventBus.Subscribe(this);
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);
        // The base initializes first, then the attached navigation view model.
        await NavigationViewModel.Initialize(ct);
    }

    public override void Dispose()
    {
        eventBus.Unsubscribe(this);
        base.Dispose();
    }

    /// <summary>
    /// This runs on the main thread for each navigation point change and sets the flag regardless
    /// of the event's contents.
    /// </summary>
    [Subscribe(EventHandlerType.MainThread)]
    private void OnNavigationPointChange(NavigationPointChangeEvent @event)
    {
        MainViewModel.ShouldHideNavigationDrawer = true;
    }

}
