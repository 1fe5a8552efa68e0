/*
 * Backs the form that creates, edits or deletes one activity update, handing category, rate term
 * and assignee pickers, date setting and the final close decision to a parent
 * ActivityUpdateViewModel. SetParameter must run before any command, because the model, the parent
 * and the delete snapshot are only assigned there. Saving sanitizes and validates the model inside
 * a data action. It then either lets the parent save (skip mode) or creates or updates the
 * activity through the action manager, then asks the parent to close. Deleting sends a disabled
 * copy of the model as it was when loaded. Initialized completes the first time the view appears.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public partial class ActivityUpdateFormViewModel : ViewModelWithBackStack<ActivityUpdateFormViewModel.Parameter>,
    IViewModelMarkInitialization
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IActivityActionManager activityActionManager;
    private readonly IActivityActionDataProvider activityActionDataProvider;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Assigned in SetParameter; until then it is null despite the non-nullable type.
    /// </summary>
    private ActivityUpdateViewModel activityUpdateViewModel = null!;
    /// <summary>
    /// Deep clone taken in SetParameter, so a delete sends the activity as loaded, not with the
    /// edits made in this form.
    /// </summary>
    private ActivityUpdateModel deleteModel = null!;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// When true, saving hands the model to the parent instead of creating or updating the activity
    /// here.
    /// </summary>
    private bool skipDataCreation;
    
    /// <summary>
    /// Carries everything SetParameter needs; Model and ActivityUpdateViewModel are expected to be
    /// non-null.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public ActivityUpdateModel Model { get; init; } = null!;
        public ActivityUpdateViewModel ActivityUpdateViewModel { get; init; } = null!;
        public bool IsBillableList { get; init; }
        public bool SkipDataCreation { get; init; }
    }

    [Reactive]
    private ActivityUpdateModel model = null!;
    [Reactive]
    private bool shouldDisplayBackIcon;
    [Reactive]
    private bool isBillableList;
    [Reactive]
    private BillableLaborModel primaryLabor = null!;

    /// <summary>
    /// Continuations run asynchronously so code awaiting Initialized does not run inline inside
    /// OnViewAppeared.
    /// </summary>
    private readonly TaskCompletionSource init = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public Task Initialized => init.Task;

    public ReactiveCommand<Unit, Unit>  ShowActivityCategoryListCommand { get; }
    public ReactiveCommand<User, Unit>  ShowLaborCategoryListCommand { get; }
    public ReactiveCommand<Unit, Unit>  ShowRateTermListCommand {get; }
    public ReactiveCommand<Unit, Unit>  AddAssigneeCommand { get; }
    public ReactiveCommand<Unit, Unit>  AddCurrentUserCommand { get; }
    public ReactiveCommand<Unit, Unit>  CopyEntityUpdateDescriptionCommand { get; }
    public ReactiveCommand<Unit, Unit>  SaveCommand { get; }
    public ReactiveCommand<Unit, Unit>  DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit>  TryCloseCommand { get; }
    
    /// <summary>
    /// Only service requests and work tickets have a copy title; any other related object type
    /// yields null.
    /// </summary>
    public string CopyButtonTitle => Model.RelatedObjectType switch
    {
        ActivityRelatedObjectType.ServiceRequest => AppResources.AddCaseUpdateDescription,
        ActivityRelatedObjectType.WorkTicket => AppResources.AddWorkTicketUpdateDescription,
        _ => null!,
    };

    public ActivityUpdateFormViewModel(
        IViewModelNavigator navigator,
        IDataActionExecutor dataActionExecutor,
        IActivityActionManager activityActionManager,
        IActivityActionDataProvider activityActionDataProvider,
        IAnalyticsManager analyticsManager,
        IHasUserSession hasUserSession,
        IMessagePresenter messagePresenter
        ) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.activityActionManager = activityActionManager ?? throw new ArgumentNullException(nameof(activityActionManager));
        this.activityActionDataProvider = activityActionDataProvider ?? throw new ArgumentNullException(nameof(activityActionDataProvider));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        ShowActivityCategoryListCommand = LockableReactiveCommand.CreateFromTask(DoShowActivityCategoryListAsync);
        ShowLaborCategoryListCommand = LockableReactiveCommand.CreateFromTask<User>(DoShowLaborCategoryListAsync);
        // Rate terms can be picked only after at least one labor row has a category.
        ShowRateTermListCommand = LockableReactiveCommand.CreateFromTask(DoShowRateTermListAsync, ObserveAnyCategorySelected(this).ObserveOn(RxApp.MainThreadScheduler));
        AddAssigneeCommand = LockableReactiveCommand.CreateFromTask(
            DoAddAssigneeAsync, this.WhenAnyValue(vm => vm.Model.CanAddAssignee).ObserveOn(RxApp.MainThreadScheduler));
        AddCurrentUserCommand = ReactiveCommand.CreateFromTask(DoAddCurrentUser, this.WhenAnyValue(vm => vm.Model.CanAddCurrentUser).ObserveOn(RxApp.MainThreadScheduler));
        CopyEntityUpdateDescriptionCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(CopyEntityUpdateDescriptionAsync));
        SaveCommand = ReactiveCommand.CreateFromTask(FuncDecorator.SynchronizedTaskNoWait(DoSaveAsync));
        DeleteCommand = ReactiveCommand.CreateFromTask(DoDeleteActivityAsync, this.WhenAnyValue(vm => vm.Model.CanBeDeleted).ObserveOn(RxApp.MainThreadScheduler));
        TryCloseCommand = ReactiveCommand.Create(DoTryClose);
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);
        Model = parameter.Model;
        // Cloned right after Model is set, so the snapshot matches the incoming model before any
        // user edits.
        deleteModel = Model.DeepClone();
        activityUpdateViewModel = parameter.ActivityUpdateViewModel;
        // Gives the parent a back-reference to this form.
        activityUpdateViewModel.ActivityUpdateFormViewModel = this;
        IsBillableList = parameter.IsBillableList;
        skipDataCreation = parameter.SkipDataCreation;
        // The back icon shows when the parent has a page to go back to, or whenever skip mode is
        // on.
        ShouldDisplayBackIcon = parameter.ActivityUpdateViewModel.CanGoBack || skipDataCreation;
    }

    /// <summary>
    /// Emits whether any labor row has a category. It starts with false and re-evaluates whenever
    /// the list changes or any row's Category changes. Example: two rows with no category give
    /// false; setting one gives true; setting the second also yields true, which
    /// DistinctUntilChanged suppresses.
    /// </summary>
    private static IObservable<bool> ObserveAnyCategorySelected(ActivityUpdateFormViewModel? vm)
    {
        if (vm is null)
        {
            // With no view model there is nothing to observe, so the command stays disabled.
            return Observable.Return(false);
        }

        return vm.WhenAnyValue(x => x.Model)
            .Where(model => model is not null)
            .SelectMany(model =>
            {
                var userBillableLaborChanges = model.UserBillableLaborModels.Connect();
                var userCategoryChanges =
                    userBillableLaborChanges.AutoRefreshOnObservable(ubl =>
                        ubl.Model?.WhenAnyValue(m => m.Category).Select(_ => Unit.Default) ?? Observable.Return(Unit.Default));

                return userCategoryChanges
                    .StartWith(new ChangeSet<UserBillableLaborModel>())
                    .Select(_ => model.UserBillableLaborModels.Items.Any(i => i.Model?.Category is not null))
                    .DistinctUntilChanged();
            })
            .StartWith(false)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Replay(1)
            .RefCount();
    }

    protected override void OnActivated(
        System.Reactive.Disposables.CompositeDisposable disposables)
    {
        base.OnActivated(disposables);

        // If no model has been set yet, PrimaryLabor is not tracked.
        if (Model is not { } model)
        {
            return;
        }

        // Recomputes PrimaryLabor on every change set of the labor list, on the main thread; the
        // subscription ends with the activation.
        model.UserBillableLaborModels
            .Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                PrimaryLabor = Model.GetPrimaryLabor();
            })
            .DisposeWith(disposables);
    }

    protected override void OnViewAppeared(ViewStateFlags flags)
    {
        base.OnViewAppeared(flags);
        // TrySetResult makes later appearances harmless, because the task is already complete.
        init.TrySetResult();
    }

    public void SetStartDate(DateTime? date)
    {
        // Not awaited; the caller returns before the parent finishes setting the date.
        activityUpdateViewModel.SetStartDateAsync(date).RunAndForget();
    }
    
    public void SetBillableLaborTimeSpent(DateTime? dateTime)
    {
        activityUpdateViewModel.SetBillableLaborTimeSpent(dateTime);
    }

    public void DeleteAssignee(long id)
    {
        // Keeps every assignee whose Id differs; an unknown id leaves the list as it was, but it
        // is still set again.
        Model.SetAssignees(Model.Assignees.Items.Where(it => it.Id != id));
    }

    private async Task DoShowActivityCategoryListAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewShowActivityCategories");

        await activityUpdateViewModel.ShowActivityCategoryListAsync(ct);
    }
    
    private async Task DoShowLaborCategoryListAsync(User assignee, CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewShowLaborCategories");

        await activityUpdateViewModel.ShowLaborCategoryListAsync(assignee, ct);
    }

    private async Task DoShowRateTermListAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewShowRateTerms");

        await activityUpdateViewModel.ShowRateTermListAsync(ct);
    }
    
    private async Task DoAddAssigneeAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewAddAssignee");

        await activityUpdateViewModel.ShowAssigneeSelectionAsync(ct);
    }

    private async Task DoAddCurrentUser(CancellationToken ct = default)
    {
        // Copies the current assignees, appends Model.User and sorts by FullName. Example: Bo and
        // Di plus the user Cy give Bo, Cy, Di.
        var assignees = Model.Assignees.Items.ToList();
        assignees.Add(Model.User);
        // The analytics event is fire-and-forget so it does not delay the assignee update.
        analyticsManager.Add(GetType(), "ActivityUpdateFormViewAddCurrentUser", eventProperties: AnalyticsEventProperties.WithId(Model.User?.SyncId, "User")).RunAndForget();
        await Model.SetAssigneesAndUpdateRateTermIfNeededAsync(
            assignees.OrderBy(it => it.FullName),
            activityActionDataProvider,
            ct);
    }

    private async Task CopyEntityUpdateDescriptionAsync(CancellationToken ct)
    {
        // Copies without asking when the description is blank or already equals the entity update
        // description. Otherwise it asks the user, and a null presenter result or a false answer
        // cancels.
        if (!string.IsNullOrWhiteSpace(Model.Description) && Model.Description != Model.EntityUpdateDescription && 
            (await App.Services.GetRequiredService<IMessagePresenter>().PresentContinueCancel(AppResources.CopyDescription, ct: ct) is not {} answer ||
            !await answer.Result))
        {
            return;
        }
        
        Model.CopyDescriptionFromEntityUpdate();
    }
    
    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewSave", eventProperties: AnalyticsEventProperties.WithProperty("Uuid", Model.Uuid));

        // Order matters: the default description is filled and old errors are cleared before
        // sanitizing, so validation sees the final values.
        Model.SetDescriptionIfNeeded();
        Model.ResetErrors();
        Model.Sanitize();
        var errors = await dataActionExecutor.Run((dc, ct) => Model.ValidateModelAsync(dc, hasUserSession, ct), ct);
        // Any validation error aborts the save and leaves the form open.
        if (errors.Count > 0)
        {
            return;
        }

        // Last used labor categories are remembered before either save path, so they are kept even
        // if the later save fails.
        hasUserSession.SetLastUsedLaborCategoryPerUser(Model.UserBillableLaborModels.Snapshot());
        if (skipDataCreation)
        {
            // In skip mode the parent persists the model; on Android phones this page closes
            // itself, and on other devices it stays for the parent to handle.
            await activityUpdateViewModel.SaveModelAsync(ct);
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                await Navigator.Close(this, ct: ct);
            }
            return;
        }

        // An unmodified model skips persistence but still closes; a failed create or update keeps
        // the form open.
        if (Model.IsModified)
        {
            var success = Model.IsCreate
                ? await activityActionManager.CreateActivity(Model, ct)
                : await activityActionManager.UpdateActivity(Model, ct);
            if (!success)
            {
                return;
            }
        }

        // overrideCheck true tells the parent to close without its dirty check, since the data was
        // just saved.
        CloseIfNotDirty(overrideCheck: true);
    }

    private async Task DoDeleteActivityAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ActivityUpdateFormViewDelete", eventProperties: AnalyticsEventProperties.WithProperty("Uuid", Model.Uuid));

        // The message text depends on whether the form came from the billable list; a null result
        // or a declined answer cancels the delete.
        if ((await messagePresenter.Present(
                messageText: IsBillableList
                    ? AppResources.ThisWillDeleteTheBillableActivityRecordAreYouSure
                    : AppResources.ThisWillDeleteTheActivityRecordAreYouSure,
                hasConfirmButton: true,
                confirmationText: AppResources.Delete,
                dismissText: AppResources.Cancel,
                ct: ct)) is not {} answer ||
            !await answer.Result)
        {
            return;
        }

        // Only the first labor row of the snapshot is disabled, and only when it has a model.
        if (deleteModel.UserBillableLaborModels is { Count: > 0 } &&
            deleteModel.UserBillableLaborModels.Items.First().Model is not null)
        {
            deleteModel.UserBillableLaborModels.Items.First().Model!.Disabled = true;
        }

        // From the billable list only the labor row goes away; otherwise the whole activity is
        // disabled too.
        if (!IsBillableList)
        {
            deleteModel.Disabled = true;
        }
        
        // The result of UpdateActivity is not checked, so the form closes even if the update
        // fails.
        await activityActionManager.UpdateActivity(deleteModel, ct);
        CloseIfNotDirty(overrideCheck: true);
    }

    private void DoTryClose()
    {
        analyticsManager.Add(GetType(), "ActivityUpdateFormViewTryClose").RunAndForget();
        CloseIfNotDirty();
    }

    /// <summary>
    /// The parent decides whether closing is allowed. The callback closes this page only on Android
    /// phones, and the returned task is not awaited.
    /// </summary>
    public void CloseIfNotDirty(bool overrideCheck = false)
    {
        activityUpdateViewModel.CloseIfNotDirty(() =>
        {
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                Navigator.Close(this).RunAndForget();
            }
        }, overrideCheck).RunAndForget();
    }
}

/// <summary>
/// Adds no members of its own over ItemPickerListViewModel; it only forwards the navigator and
/// analytics manager to the base constructor.
/// </summary>
public sealed class ActivityUpdateItemPickerListViewModel : ItemPickerListViewModel
{
    public ActivityUpdateItemPickerListViewModel(
        IViewModelNavigator navigator,
        IAnalyticsManager analyticsManager) : base(navigator, analyticsManager)
    {
    }
}
