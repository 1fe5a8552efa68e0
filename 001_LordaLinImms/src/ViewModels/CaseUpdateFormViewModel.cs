/*
 * Backs the form for creating or editing a case on top of a shared update-form base. SetParameter
 * supplies the model and parent view model, and then Initialize either tracks custom-field
 * applicability for an edit or restores a create draft and starts auto-saving it. Model change
 * events, selected property changes and custom field value changes all route to StoreDraft.
 * StoreDraft starts a background store tagged with a generation number, and ClearCreateDraftAsync
 * bumps that number so stores that finish late remove what they wrote. The base class calls the
 * overrides around saving: an unassigned-case prompt before creation, a draft store before each
 * attempt, and draft clearing after success or close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateFormViewModel : BaseUpdateFormViewModel<CaseUpdateModel, CaseUpdateViewModel, CaseUpdateFormViewModel.Parameter>
{
    private readonly IFormAutoSaveManager formAutoSaveManager;
    private readonly INetworkActionExecutor networkActionExecutor;
    /// <summary>
    /// Holds every subscription that triggers a draft store. Once StopDraftMonitoring disposes it,
    /// anything later added with DisposeWith is disposed at once.
    /// </summary>
    private readonly CompositeDisposable draftSubscriptions = new();
    private readonly INetworkStatusMonitor networkStatusMonitor;
    /// <summary>
    /// Set once draft monitoring is torn down, so change events that still arrive do nothing.
    /// </summary>
    private bool isDraftMonitoringStopped;
    /// <summary>
    /// True when a draft existed before Initialize restored it, or after any store completes; reset
    /// when the draft is cleared.
    /// </summary>
    private bool hasSavedCreateDraft;
    /// <summary>
    /// Once true, no new store runs, and a store already in flight deletes its output when it
    /// finishes.
    /// </summary>
    private bool isCreateDraftCleared;
    /// <summary>
    /// Incremented on each clear. Background stores capture it when triggered and treat a changed
    /// value as stale.
    /// </summary>
    private int draftStoreGeneration;

    public sealed class Parameter : ViewModelBackStackParameter
    {
        public CaseUpdateModel Model { get; set; } = null!;

        public CaseUpdateViewModel CaseUpdateViewModel { get; set; } = null!;
    }

    /// <summary>
    /// The source generator turns this into a HasRestrictedFields property with change
    /// notification; SetParameter fills it.
    /// </summary>
    [Reactive]
    private bool hasRestrictedFields;

    public bool IsDeleteSymptomsVisible => Model.Symptoms.Count > 0;

    public string RestrictedFieldsText
    {
        get
        {
            // Inserts the lower-cased case entity name into the resource's format template.
            return string.Format(AppResources.EntityCannotBeUpdated, AppResources.Case.ToLowerInvariant());
        }
    }

    public ReactiveCommand<Unit, Unit> ShowMultipleCasesHelpCommand { get; }

    public ReactiveCommand<Point, Unit> AddNotifiedCommand { get; }

    public ReactiveCommand<Point, Unit> ShowServiceBudgetsCommand { get; }

    public ReactiveCommand<string, Unit> UpdateEstimatedCostAmountCommand { get; }

    public ReactiveCommand<Point, Unit> ShowCurrencyListCommand { get; }

    public ReactiveCommand<Unit, Unit> NotifyCurrentUserCommand { get; }

    public CaseUpdateFormViewModel(
        IViewModelNavigator navigator,
        IFormFileManager formFileManager,
        ICustomFieldFileManager customFieldFileManager,
        IFileManager fileManager,
        ITimeZoneOffsetProvider timeZoneOffsetProvider,
        IAutoCompleteProvider autoCompleteProvider,
        ICaseActionManager caseActionManager,
        IDeviceActionManager deviceActionManager,
        IDataActionExecutor dataActionExecutor,
        IHasUserSession hasUserSession,
        IEventBus eventBus,
        IAnalyticsManager analyticsManager,
        IBarcodeScanner barcodeScanner,
        IFormAutoSaveManager formAutoSaveManager,
        INetworkActionExecutor networkActionExecutor,
        INetworkStatusMonitor networkStatusMonitor) : base(navigator,
                                                            formFileManager,
                                                            customFieldFileManager,
                                                            fileManager,
                                                            timeZoneOffsetProvider,
                                                            autoCompleteProvider,
                                                            caseActionManager,
                                                            deviceActionManager,
                                                            dataActionExecutor,
                                                            hasUserSession,
                                                            eventBus,
                                                            analyticsManager,
                                                            barcodeScanner)
    {
        this.formAutoSaveManager = formAutoSaveManager ?? throw new ArgumentNullException(nameof(formAutoSaveManager));
        this.networkActionExecutor = networkActionExecutor ?? throw new ArgumentNullException(nameof(networkActionExecutor));
        this.networkStatusMonitor = networkStatusMonitor ?? throw new ArgumentNullException(nameof(networkStatusMonitor));

        ShowMultipleCasesHelpCommand = ReactiveCommand.CreateFromTask(ShowMultipleCasesHelpAsync);
        // Both lockable commands share the CanExecuteCommands gate; the budget and currency
        // commands are also gated by model flags observed on the UI scheduler.
        AddNotifiedCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(AddNotifiedAsync, CanExecuteCommands);
        ShowServiceBudgetsCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(
            ShowServiceBudgetsAsync,
            CanExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsSelectBudgetAllowed).ObserveOn(RxApp.MainThreadScheduler));
        UpdateEstimatedCostAmountCommand = ReactiveCommand.Create<string>(DoUpdateEstimatedCostAmount);
        ShowCurrencyListCommand = LockableReactiveCommand.CreateFromLockableTask<Point>(
            DoDisplayCurrencyListAsync,
            CanExecuteCommands,
            this.WhenAnyValue(vm => vm.Model.IsEstimatedCostAllowed).ObserveOn(RxApp.MainThreadScheduler));
        NotifyCurrentUserCommand = ReactiveCommand.Create(NotifyCurrentUser);
    }

    /// <summary>
    /// Must run before Initialize, since Model and BaseUpdateViewModel are assigned only here.
    /// </summary>
    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        Model = parameter.Model;
        BaseUpdateViewModel = parameter.CaseUpdateViewModel;
        Model.FileManager = FileManager;
        // A model without a custom fields model counts as having no restricted fields.
        HasRestrictedFields = Model.CustomFieldsModel?.HasRestrictedFields ?? false;
    }

    public override async Task Initialize(CancellationToken ct = default)
    {
        await base.Initialize(ct);

        // Editing needs no draft handling, only custom-field applicability tracking tied to
        // DisposeToken.
        if (!Model.IsCreate)
        {
            Model.TrackCustomFieldsApplicability(DataActionExecutor, null, DisposeToken);
            return;
        }

        // The save date is read before Restore, so it records whether a draft existed beforehand;
        // only then is the model marked as restored.
        hasSavedCreateDraft = formAutoSaveManager.GetSaveDate(Model).HasValue;
        isCreateDraftCleared = false;
        await formAutoSaveManager.Restore(Model, ct);
        if (hasSavedCreateDraft)
        {
            Model.MarkCreateDraftRestored();
        }

        // Monitoring and the handler are attached after Restore, so values written by the restore
        // itself happen before StoreDraft is hooked up.
        Model.StartChangeMonitoring();
        isDraftMonitoringStopped = false;
        Model.ChangeMonitor.OnChange += StoreDraft;
        Model.WhenAnyValue(
                it => it.Name,
                it => it.CaseDescription,
                it => it.ExternalNumber,
                it => it.ReportedDate,
                it => it.EstimatedCostAmount)
            .Skip(1)
            .Subscribe(_ => StoreDraft())
            .DisposeWith(draftSubscriptions);
        TrackCustomFieldDraftChanges();
    }

    public override void Dispose()
    {
        // Detaches the draft handlers before the base class tears down the rest.
        StopDraftMonitoring();
        base.Dispose();
    }

    public void DeleteNotified(long id)
    {
        // Rebuilds the list without the given id; an unknown id leaves the same persons but still
        // goes through UpdateNotifiedPersons.
        Model.UpdateNotifiedPersons(Model.NotifiedPersons.Items
            .Where(it => it.Id != id));
    }

    public void NotifyCurrentUser()
    {
        var persons = Model.NotifiedPersons.Items.ToList();
        if (persons.GetIds().Contains(Model.User.Id))
        {
            return; // Cancel it if current user is already added in the list
        }

        // The current user is appended and the whole list is re-sorted by FullName before
        // replacing the model's list.
        persons.Add(Model.User);
        Model.UpdateNotifiedPersons(persons.OrderBy(it => it.FullName));
    }

    protected override async Task<DeviceIssueClearabilityResult> GetDeviceIssueClearabilityAsync(
        BaseUpdateModel.DeviceModel deviceModel,
        CancellationToken ct)
    {
        // Looks up the server-side ids for the local device issue; a model without a DeviceIssueId
        // throws here.
        var serverIds = await DataActionExecutor.Run(
            (dc, ct) => DeviceIssueQueries.GetDeviceIssueServerIdsAsync(
                dc,
                deviceModel.DeviceIssueId ?? throw new InvalidOperationException(nameof(deviceModel.DeviceIssueId)),
                ct),
            ct);

        // If either server id is missing, the item has not reached the server, and the base
        // class's answer is used.
        if (!serverIds.DeviceIssueId.HasValue || !serverIds.CaseId.HasValue)
        {
            return await base.GetDeviceIssueClearabilityAsync(deviceModel, ct);
        }

        var isClearable = await networkActionExecutor.Run(
            async (client, ct) =>
            {
                // A null response content or data yields null and the exception below.
                // SingleOrDefault also throws if the server returns the case id twice.
                var @case = (await client.SR.EntityById(serverIds.CaseId.Value, null, false, ct)).Content?.Data?
                    .SingleOrDefault(@case => @case.Id == serverIds.CaseId.Value);
                if (@case is null)
                {
                    throw new InvalidOperationException($"Case {serverIds.CaseId.Value} was not returned by the server.");
                }

                // A case without work tickets is checked against an empty list.
                return (@case.WorkTickets ?? new List<WT_DTO>()).IsDeviceIssueClearable(serverIds.DeviceIssueId.Value);
            },
            NetworkActionType.Interactive,
            ct);

        return new DeviceIssueClearabilityResult(isClearable, true);
    }

    /// <summary>
    /// Any status other than Available, not only a confirmed offline state, makes the preflight
    /// unavailable.
    /// </summary>
    protected override bool IsDeviceIssueClearabilityPreflightUnavailable =>
        networkStatusMonitor.NetworkStatus != NetworkStatus.Available;

    protected override void DoDeleteProblemCause(long? deviceId)
    {
        // With no device id, the case-level cause is cleared instead of a device's.
        if (deviceId.HasValue)
        {
            base.DoDeleteProblemCause(deviceId);
        }
        else
        {
            Model.Cause = null;
        }
    }

    protected override void DoDeleteResolution(long? deviceId)
    {
        // With no device id, the case-level resolution is cleared instead of a device's.
        if (deviceId.HasValue)
        {
            base.DoDeleteResolution(deviceId);
        }
        else
        {
            Model.Resolution = null;
        }
    }

    protected override void DoDeleteJobNumber()
    {
        // The base handling always runs; the model's job number is nulled only when the model
        // allows changing it.
        base.DoDeleteJobNumber();

        if (!Model.CanChangeJobNumber)
        {
            return;
        }

        Model.JobNumber = null;
    }

    protected override ActivityRelatedObjectModel GetActivityRelatedObjectModel()
    {
        return new ActivityRelatedObjectModel
        {
            RelatedObjectType = ActivityRelatedObjectType.ServiceRequest,
            CaseListModel = Model.CaseListModel,
        };
    }

    protected override void PersistSuggestions()
    {
        AutoCompleteProvider.PersistSuggestions(Model.CustomFieldsModel?.GroupTypeMap);
    }

    protected override async Task<string?> OnScanBarcode(UpdateFormBarcodeScanFields scanField, CancellationToken ct)
    {
        await AnalyticsManager.Add(GetType(), "CaseUpdateFormViewScanBarcode");
        var barcode = await base.OnScanBarcode(scanField, ct);

        if (string.IsNullOrWhiteSpace(barcode))
        {
            return barcode;
        }

        if (scanField == UpdateFormBarcodeScanFields.ExternalNumber)
        {
            Model.ExternalNumber = barcode;
        }

        return barcode;
    }

    /// <summary>
    /// Checks run cheapest first and return ContinueSave without prompting when the case already
    /// has assignees, when the contract has a default assignee, or when the user may neither assign
    /// nor be assigned. For example, a user who can be assigned but cannot assign others sees the
    /// dialog with only the assign-to-me button.
    /// </summary>
    protected override async Task<UnassignedCaseResultAction> PerformPreCreationActionsAsync(DataContext dc, CancellationToken ct)
    {
        if (Model.AssignedUsers is { Count: > 0 })
        {
            return UnassignedCaseResultAction.ContinueSave;
        }

        if (await dc.Set<ContractDefaultAssignee>().CountAsync(contractDefaultAssignee => contractDefaultAssignee.ContractId == Model.Contract.Id, ct) > 0)
        {
            return UnassignedCaseResultAction.ContinueSave;
        }

        var user = await UserQueries.GetUserAsync(dc, HasUserSession, ct) ??
                   throw new InvalidOperationException("user == null");
        if (!user.CanAssignCase(Model.Contract.Id) && !user.CanBeAssignToCase(Model.Contract.Id))
        {
            return UnassignedCaseResultAction.ContinueSave;
        }

        var parameter = new UnassignedCaseMessageViewModel.Parameter
        {
            MessageText = AppResources.UnassignedCaseMessage,
            DisplayAssignToMeButton = user.CanBeAssignToCase(Model.Contract.Id),
            DisplayAssignToOthersButton = user.CanAssignCase(Model.Contract.Id),
        };

        var viewModel = await Navigator.Navigate<UnassignedCaseMessageViewModel, UnassignedCaseMessageViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions(),
            ct);
        // A dialog that was not shown (a null view model) is treated like choosing to save
        // unassigned, but without setting ContinueUnassigned.
        if (viewModel == null)
        {
            return UnassignedCaseResultAction.ContinueSave;
        }

        var result = await viewModel.Result;
        switch (result)
        {
            case UnassignedCaseOptions.AssignMe:
                // Choosing assign-to-me replaces the assigned users with just the current user
                // before saving continues.
                Model.UpdateAssignedUsers([user]);
                return UnassignedCaseResultAction.AssignMeContinueSave;
            case UnassignedCaseOptions.AssignOthers:
                return UnassignedCaseResultAction.ShowAssignedUsers;

            case UnassignedCaseOptions.ContinueUnassigned:
                Model.ContinueUnassigned = true;
                return UnassignedCaseResultAction.UnassignedContinueSave;

            default:
                throw new ArgumentOutOfRangeException(nameof(result), result, null);
        }
    }

    protected override Task BeforeCreateSaveAttemptAsync(CancellationToken ct)
    {
        // Awaited and called without an expected generation, so this store is never treated as
        // stale; it only stops if the draft is already cleared.
        return StoreDraftAsync(ct);
    }

    protected override Task<bool> EnsureSaveStateCurrentAsync(CancellationToken ct)
    {
        return Model.SettleCustomFieldsApplicabilityAsync(DataActionExecutor, ct);
    }

    protected override async Task OnCreateSaveSucceededAsync(long? createdEntityId, CancellationToken ct)
    {
        // With multiple cases the draft is cleared even when no single created id comes back; a
        // single create without an id keeps it.
        if (createdEntityId.HasValue || Model.IsMultipleCases)
        {
            await ClearCreateDraftAsync(ct);
        }
    }

    protected override Task OnCloseNotCanceledAsync(CancellationToken ct)
    {
        // Closing a create form without cancelling discards its draft unless it was already
        // cleared.
        return Model.IsCreate && !isCreateDraftCleared
            ? ClearCreateDraftAsync(ct)
            : Task.CompletedTask;
    }

    private void StoreDraft()
    {
        if (isDraftMonitoringStopped || isCreateDraftCleared)
        {
            return;
        }

        // The generation is captured synchronously when the change fires, before the
        // fire-and-forget store starts.
        var generation = Volatile.Read(ref draftStoreGeneration);
        StoreDraftAsync(expectedGeneration: generation).RunAndForget();
    }

    private async Task StoreDraftAsync(
        CancellationToken ct = default,
        int? expectedGeneration = null)
    {
        if (!Model.IsCreate)
        {
            return;
        }

        // For example, a store captures generation 0, and then ClearCreateDraftAsync raises it to
        // 1. The check here skips the store, or the check after the await notices the change.
        if (isCreateDraftCleared || IsStaleDraftStore(expectedGeneration))
        {
            return;
        }

        await formAutoSaveManager.Store(Model, ct);

        if (isCreateDraftCleared || IsStaleDraftStore(expectedGeneration))
        {
            // The store finished after a clear, so what it just wrote is removed again.
            await formAutoSaveManager.ClearAsync(Model, ct);
            return;
        }

        if (!isCreateDraftCleared)
        {
            hasSavedCreateDraft = true;
        }
    }

    /// <summary>
    /// Returns early on a repeat call. The flag and the generation bump are set before awaiting
    /// ClearAsync, so any store that checks afterwards sees the clear.
    /// </summary>
    private async Task ClearCreateDraftAsync(CancellationToken ct)
    {
        if (isCreateDraftCleared)
        {
            return;
        }

        StopDraftMonitoring();
        Interlocked.Increment(ref draftStoreGeneration);
        isCreateDraftCleared = true;
        await formAutoSaveManager.ClearAsync(Model, ct);
        hasSavedCreateDraft = false;
        Model.MarkCreateDraftCleared();
    }

    private bool IsStaleDraftStore(int? expectedGeneration)
    {
        // A null expected generation, used by awaited stores, never counts as stale.
        return expectedGeneration is int generation
               && generation != Volatile.Read(ref draftStoreGeneration);
    }

    private void StopDraftMonitoring()
    {
        // A second call returns early, so Dispose after a clear does not dispose or detach twice.
        if (isDraftMonitoringStopped)
        {
            return;
        }

        isDraftMonitoringStopped = true;
        draftSubscriptions.Dispose();
        // Model may still be null if the view model is disposed before SetParameter ran.
        if (Model is not null)
        {
            Model.ChangeMonitor.OnChange -= StoreDraft;
        }
    }

    private void TrackCustomFieldDraftChanges()
    {
        // Custom fields are enumerated once, so fields added to the model later are not watched.
        foreach (var customField in Model.CustomFieldsModel?.GetAllCustomFields()
                                     ?? Enumerable.Empty<CustomField>())
        {
            customField.Values
                .ToObservableChangeSet()
                .AutoRefresh()
                .Skip(1)
                .Subscribe(_ => StoreDraft())
                .DisposeWith(draftSubscriptions);
        }
    }

    private async Task ShowMultipleCasesHelpAsync(CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(
            GetType(),
            "ViewMultipleCasesHelpMessage");

        await Navigator.NavigateMessage(AppResources.MultipleCasesHelpMessage, null, null, ct);
    }

    private async Task AddNotifiedAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(
            GetType(),
            "ViewUpdateNotifiedUsers");

        await DataActionExecutor.Run(
            async (dc, ct) => await BaseUpdateViewModel.ShowNotifiedSelectionAsync(dc, Model, buttonLocation, ct),
            ct);
    }

    private async Task ShowServiceBudgetsAsync(Point buttonLocation, CancellationToken ct)
    {
        await EventBus.PostAnalyticsEvent(
            GetType(),
            "BaseUpdateFormViewShowServiceBudgets");

        await DataActionExecutor.Run(
            async (dc, ct) => await BaseUpdateViewModel.ShowServiceBudgetSelectionAsync(dc, Model, buttonLocation, ct),
            ct);
    }

    private void DoUpdateEstimatedCostAmount(string amountStr)
    {
        if (!Model.CanChangeEstimatedCost)
        {
            return;
        }

        // A parsable string sets the amount and a blank one clears it. Any other text, such as
        // "abc", leaves the previous amount unchanged.
        if (decimal.TryParse(amountStr, out var amount))
        {
            Model.EstimatedCostAmount = amount;
        }
        else if (string.IsNullOrWhiteSpace(amountStr))
        {
            Model.EstimatedCostAmount = null;
        }

        var amountDecimalStr = Model.EstimatedCostAmount?.ToString();
        // For example, "12.50" becomes "12.50". "abc" with a previous amount of 5 shows "5", and
        // "abc" with no amount shows "abc" as typed.
        Model.EstimatedCostString = !string.IsNullOrWhiteSpace(amountDecimalStr) ? amountDecimalStr : amountStr;
    }

    private async Task DoDisplayCurrencyListAsync(Point buttonLocation, CancellationToken ct = default)
    {
        if (!Model.CanChangeEstimatedCost)
        {
            return;
        }

        ct.ThrowIfCancellationRequested();
        // The picker lists every InternationalCurrency value, using its numeric value as the
        // picker id.
        var currencies = Enum.GetValues(typeof(InternationalCurrency)).Cast<InternationalCurrency>().ToArray();
        if (currencies.Length == 0)
        {
            await Navigator.NavigateMessage(AppResources.NoCurrenciesFound, null, null, ct);
            return;
        }

        var pickerItems = currencies
            .Select(it => new ItemPickerListViewModel.PickerItem(Convert.ToInt64(it), it.GetEnumMemberAttributeValue()))
            .ToList();
        var parameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.CurrencyList,
            SelectedIds = Model.EstimatedCostCurrency.HasValue
                ? [Convert.ToInt64(Model.EstimatedCostCurrency.Value)]
                : [],
            Items = pickerItems,
            IsSingleValue = true,
            PickerButtonLocation = buttonLocation,
        };

        var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
            parameter,
            ViewPresenterOptionsProvider.GetOptions("NavigationProxy"),
            ct);
        if (viewModel == null)
        {
            return;
        }

        var selectedIds = await viewModel.Result;
        // A null or empty selection clears the currency.
        if (selectedIds == null || !selectedIds.Any())
        {
            Model.EstimatedCostCurrency = null;
            return;
        }

        var selectedId = Model.EstimatedCostCurrency.HasValue
            ? Convert.ToInt64(Model.EstimatedCostCurrency.Value)
            : -1;

        // If no currency matches the returned id, FirstOrDefault yields the enum's default value.
        // The model is written only when the chosen id differs from the current one, which is -1
        // when none is set.
        var selectedCurrency = currencies.FirstOrDefault(it => Convert.ToInt64(it) == selectedIds.First());
        if (Convert.ToInt64(selectedCurrency) != selectedId)
        {
            Model.EstimatedCostCurrency = selectedCurrency;
        }
    }
}
