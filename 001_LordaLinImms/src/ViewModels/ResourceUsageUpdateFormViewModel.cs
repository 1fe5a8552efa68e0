/*
 * Drives the form for editing one resource usage record, either a material usage or a
 * miscellaneous usage, together with a parent ResourceUsageUpdateViewModel. SetParameter must run
 * before Initialize or any command, because it supplies the Model and links this form to the
 * parent in both directions. Picking materials, units and currencies, checking for unsaved changes
 * and saving in skip-creation mode are all handed to the parent. Save and delete first validate
 * the model, then persist it through the resource usage action manager and close. Each async
 * command shares the same canExecuteCommands subject, and miscellaneous usage names are loaded
 * from the database into an observable list.
 */
using DynamicData;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels;

public partial class ResourceUsageUpdateFormViewModel : ViewModelWithBackStack<ResourceUsageUpdateFormViewModel.Parameter>
{
    private readonly IDataActionExecutor dataActionExecutor;
    private readonly IResourceUsageActionManager resourceUsageActionManager;
    private readonly IAnalyticsManager analyticsManager;
    private readonly IMessagePresenter messagePresenter;
    /// <summary>
    /// Backing list for MiscellaneousUsageNameModels. It is filled only in Initialize, and only for
    /// records that are not material usages.
    /// </summary>
    private readonly SourceList<MiscellaneousUsageNameModel> miscellaneousUsageNameModels = new();
    /// <summary>
    /// The same subject is handed to every lockable command. It starts as true.
    /// </summary>
    private readonly BehaviorSubject<bool> canExecuteCommands = new(true);
    /// <summary>
    /// Stays null until SetParameter runs. Members that use it with the null-forgiving operator
    /// throw if they are called before then.
    /// </summary>
    private ResourceUsageUpdateViewModel? resourceUsageUpdateViewModel;
    /// <summary>
    /// When true, saving passes the model back to the parent instead of writing it through the
    /// resource usage action manager.
    /// </summary>
    private bool skipDataCreation;

    public ResourceUsageUpdateFormViewModel(IViewModelNavigator navigator,
                                            IDataActionExecutor dataActionExecutor,
                                            IResourceUsageActionManager resourceUsageActionManager,
                                            IAnalyticsManager analyticsManager,
                                            IMessagePresenter messagePresenter) : base(navigator)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.resourceUsageActionManager = resourceUsageActionManager ?? throw new ArgumentNullException(nameof(resourceUsageActionManager));
        this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));

        // Enabled only while the model shows its delete button. The observation moves to the main
        // thread so that can-execute changes reach the UI on the UI thread.
        ClearMaterialNameCommand = ReactiveCommand.Create(DoClearMaterialName,
                                                          this.WhenAnyValue(vm => vm.Model.ShouldShowDeleteButton)
                                                              .ObserveOn(RxApp.MainThreadScheduler));
        DisplayCustomValueEntryCommand = ReactiveCommand.Create(DoDisplayCustomValueEntry,
                                                                this.WhenAnyValue(vm => vm.Model.ShouldShowKeyboardButton)
                                                                    .ObserveOn(RxApp.MainThreadScheduler));
        // The material list applies only to material usage records, so this command is disabled
        // for any other type.
        DisplayMaterialsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayMaterialsAsync, canExecuteCommands,
                                                                                 this.WhenAnyValue(vm => vm.Model.Type, type => type == ResourceUsageModelType.MaterialUsage)
                                                                                     .ObserveOn(RxApp.MainThreadScheduler));
        DeleteMaterialsCommand = LockableReactiveCommand.CreateFromLockableTask(DoDeleteMaterialsAsync, canExecuteCommands);
        // The unit and currency pickers share one predicate, which is evaluated again whenever
        // Type or AssetModel changes.
        DisplayUnitOfMeasurementCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayUnitOfMeasurementAsync, canExecuteCommands,
                                                                                         this.WhenAnyValue(vm => vm.Model.Type, vm => vm.Model.AssetModel, CanDisplayUnitOfMeasurementCurrency)
                                                                                             .ObserveOn(RxApp.MainThreadScheduler));
        DisplayCurrencyCommand = LockableReactiveCommand.CreateFromLockableTask(DoDisplayCurrencyAsync, canExecuteCommands,
                                                                                this.WhenAnyValue(vm => vm.Model.Type, vm => vm.Model.AssetModel, CanDisplayUnitOfMeasurementCurrency)
                                                                                    .ObserveOn(RxApp.MainThreadScheduler));
        SaveCommand = LockableReactiveCommand.CreateFromLockableTask(DoSaveAsync, canExecuteCommands);
        DeleteCommand = LockableReactiveCommand.CreateFromLockableTask(DoDeleteAsync, canExecuteCommands);
        TryCloseCommand = LockableReactiveCommand.CreateFromLockableTask(DoTryClose, canExecuteCommands);
    }

    /// <summary>
    /// Model is null until SetParameter assigns it, so the property is marked to accept null.
    /// </summary>
    [AllowNull]
    [Reactive]
    public partial ResourceUsageUpdateModel Model { get; set; }

    [Reactive]
    public partial bool ShouldDisplayBackIcon { get; set; }

    public IObservableList<MiscellaneousUsageNameModel> MiscellaneousUsageNameModels => miscellaneousUsageNameModels;

    public ReactiveCommand<Unit, Unit> DisplayMaterialsCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearMaterialNameCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayCustomValueEntryCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteMaterialsCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayUnitOfMeasurementCommand { get; }

    public ReactiveCommand<Unit, Unit> DisplayCurrencyCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    public ReactiveCommand<Unit, Unit> TryCloseCommand { get; }

    /// <summary>
    /// Data that SetParameter reads when the form opens.
    /// </summary>
    public sealed class Parameter : ViewModelBackStackParameter
    {
        public ResourceUsageUpdateModel? Model { get; init; }

        /// <summary>
        /// Must be supplied, because SetParameter dereferences it without a null check.
        /// </summary>
        public ResourceUsageUpdateViewModel ResourceUsageUpdateViewModel { get; init; } = default!;

        public bool SkipDataCreation { get; init; } = false;
    }

    public override void SetParameter(Parameter parameter)
    {
        base.SetParameter(parameter);

        // The null-forgiving operator only silences the warning. A null Model here would make
        // Initialize and every command throw.
        Model = parameter.Model!;

        resourceUsageUpdateViewModel = parameter.ResourceUsageUpdateViewModel;
        // The back-reference lets the parent reach this form.
        resourceUsageUpdateViewModel.ResourceUsageUpdateFormViewModel = this;

        skipDataCreation = parameter.SkipDataCreation;
        // The back icon shows when the parent can navigate back, or when the form was opened in
        // skip-creation mode.
        ShouldDisplayBackIcon = parameter.ResourceUsageUpdateViewModel.CanGoBack || skipDataCreation;
    }

    public override Task Initialize(CancellationToken ct = default)
    {
        // Only non-material records, such as MiscellaneousUsage, need the list of existing names.
        if (Model.Type is not ResourceUsageModelType.MaterialUsage)
        {
            return GetMiscellaneousUsageNamesAsync(ct);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The parent decides whether unsaved changes block closing. The callback closes this form only
    /// on an Android phone, without awaiting the close. Save and delete pass overrideCheck as true;
    /// TryClose passes false.
    /// </summary>
    public async Task CloseIfNotDirty(bool overrideCheck = false, CancellationToken ct = default)
    {
        await resourceUsageUpdateViewModel!.CloseIfNotDirty(() =>
        {
            if (AppDeviceIdiom.IsAndroidPhone)
            {
                Navigator.Close(this, ct: ct).RunAndForget(false);
            }
        }, overrideCheck, ct);
    }

    public void ResetNameClearedFlag()
    {
        Model.IsNameCleared = false;
    }

    public bool CanDisplayUnitOfMeasurementCurrency()
    {
        return CanDisplayUnitOfMeasurementCurrency(Model.Type, Model.AssetModel);
    }

    private void DoClearMaterialName()
    {
        // The command is synchronous, so the analytics call runs without being awaited.
        analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewClearMaterialName", nameof(DoClearMaterialName),
                             AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId))).RunAndForget(false);
        Model.ClearMaterialName();
    }

    private void DoDisplayCustomValueEntry()
    {
        analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDisplayCustomValueEntry", nameof(DoDisplayCustomValueEntry),
                             AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId))).RunAndForget(false);
        Model.ShowCustomEntryValue();
    }

    private async Task DoDisplayMaterialsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDisplayMaterials", nameof(DoDisplayMaterialsAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));

        try
        {
            // Any failure is reported and then swallowed, so the command does not fault.
            await resourceUsageUpdateViewModel!.ShowMaterialsListAsync(ct);
        }
        catch (Exception ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            CrashHelper.TrackError(ex);
        }
    }

    private async Task DoDeleteMaterialsAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDeleteMaterials", nameof(DoDeleteMaterialsAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));

        // Clears the asset model. Once AssetModel is null, the unit and currency commands become
        // enabled for material usages as well.
        Model.SetAssetModel(null, true, true);
    }

    private async Task DoDisplayUnitOfMeasurementAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDisplayUnitOfMeasurement", nameof(DoDisplayUnitOfMeasurementAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));

        await resourceUsageUpdateViewModel!.ShowUnitOfMeasurementListAsync(ct);
    }

    private async Task DoDisplayCurrencyAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDisplayCurrency", nameof(DoDisplayCurrencyAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));

        await resourceUsageUpdateViewModel!.ShowCurrencyListAsync(ct);
    }

    private async Task DoSaveAsync(CancellationToken ct = default)
    {
        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewSave", nameof(DoSaveAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));
        // PerformValidationAsync returns true when errors exist, so true means stop before saving.
        if (await PerformValidationAsync(ct))
        {
            return;
        }

        // In skip-creation mode the parent saves the model, and this form does not close itself
        // here.
        if (skipDataCreation)
        {
            await resourceUsageUpdateViewModel!.SaveModelAsync(ct);
            return;
        }

        // An unmodified record skips the update and goes straight to closing. If the update
        // returns false, the form stays open.
        if (Model.IsModified)
        {
            if (!await resourceUsageActionManager.UpdateResourceUsage(Model, ct))
            {
                return;
            }
        }

        // overrideCheck is true because the data has just been saved.
        await CloseIfNotDirty(true, ct);
    }

    private async Task DoDeleteAsync(CancellationToken ct = default)
    {
        // Validation runs before the confirmation dialog, so an invalid record is never offered
        // for deletion.
        if (await PerformValidationAsync(ct))
        {
            return;
        }

        // The prompt text depends on whether the record is a material usage or a miscellaneous
        // usage.
        var result = await messagePresenter.Present(ResourceUsageModelType.MaterialUsage == Model.Type ? AppResources.ThisWillDeleteTheMaterialUsageRecordAreYouSure : AppResources.ThisWillDeleteTheMiscellaneousUsageRecordAreYouSure,
                                                    true,
                                                    AppResources.Delete,
                                                    AppResources.Cancel,
                                                    ct: ct);
        // Both a null result and a declined dialog cancel the deletion.
        if (result is null || !await result.Result)
        {
            return;
        }

        await analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewDelete", nameof(DoDeleteAsync),
                                   AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId)));

        // Deletion is done by setting Disabled and saving through the same update call. If the
        // update fails, Disabled stays true on the in-memory model.
        Model.Disabled = true;

        if (!await resourceUsageActionManager.UpdateResourceUsage(Model, ct))
        {
            return;
        }

        await CloseIfNotDirty(true, ct);
    }

    private async Task DoTryClose(CancellationToken ct = default)
    {
        // The analytics call runs without being awaited, so closing is not delayed by it.
        analyticsManager.Add(GetType(), "ResourceUsageUpdateFormViewTryClose", nameof(DoTryClose),
                             AnalyticsEventProperties.WithId(Model.ResourceUsageSyncId, nameof(Model.ResourceUsageSyncId))).RunAndForget(false);
        await CloseIfNotDirty(false, ct);
    }

    private async Task GetMiscellaneousUsageNamesAsync(CancellationToken ct)
    {
        var result = await dataActionExecutor.Run(async (dc, ct2) =>
        {
            // Drops null and whitespace-only names and keeps one entry per distinct name. For
            // example, names "Tape", "Fuel", "Fuel" and " " produce two models, Fuel and Tape.
            return await dc.Set<MiscellaneousUsage>().Where(it => !string.IsNullOrWhiteSpace(it.Name)).OrderBy(it => it.Name).Select(it => it.Name).Distinct().Select(name => new MiscellaneousUsageNameModel { Name = name }).ToListAsync(ct2);
        }, ct);
        // The view reads this data through the MiscellaneousUsageNameModels property.
        miscellaneousUsageNameModels.Set(result);
    }

    /// <summary>
    /// True for a miscellaneous usage, or for a material usage with no asset model. A material
    /// usage with an asset set returns false.
    /// </summary>
    private static bool CanDisplayUnitOfMeasurementCurrency(ResourceUsageModelType modelType, AssetModel? assetModel) => ResourceUsageModelType.MiscellaneousUsage == modelType || assetModel is null;

    /// <summary>
    /// The order matters. Old errors are cleared first so results from an earlier attempt do not
    /// remain, and sanitizing runs before validation so the cleaned values are the ones checked.
    /// The method returns true when at least one error is found.
    /// </summary>
    private async Task<bool> PerformValidationAsync(CancellationToken ct = default)
    {
        Model.ResetErrors();
        Model.Sanitize();
        return (await Model.ValidateModelAsync(ct)).Any();
    }
}
