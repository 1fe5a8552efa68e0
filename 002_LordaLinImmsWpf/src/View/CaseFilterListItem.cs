/*
 * Base row for the case filter lists. It wraps a filter state model and the list view model, and
 * its select command hands clicks to the subclass. It shows completion progress once the model
 * reports its data calculation complete. If the flag is already set at construction, progress is
 * filled at once; otherwise it is filled when the flag turns true, on the main thread scheduler.
 * That subscription lives in Disposables and is released by Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using ReactiveUI;

namespace LordaLin.Imms.Wpf.View;

public abstract class CaseFilterListItem : Imms.Data.DataObject, IDisposable
{
    private FontWeight nameFontWeight = FontWeights.Normal;

    private string completedItems = string.Empty;
    private int completedItemsProgress;
    private string completedItemsPercentage = string.Empty;

    public ReactiveCommand<Unit, Unit> ItemSelectCommand { get; }

    public FontWeight NameFontWeight
    {
        get => nameFontWeight;
        set => SetProperty(ref nameFontWeight, value);
    }

    public string CompletedItems
    {
        get => completedItems;
        set => SetProperty(ref completedItems, value);
    }

    public int CompletedItemsProgress
    {
        get => completedItemsProgress;
        set => SetProperty(ref completedItemsProgress, value);
    }

    public string CompletedItemsPercentage
    {
        get => completedItemsPercentage;
        set => SetProperty(ref completedItemsPercentage, value);
    }

    public BaseFilterStateModel Model { get; }

    protected readonly CaseFilterListViewModel ViewModel;
    protected readonly CompositeDisposable Disposables;

    /// <summary>
    /// SetupProgress runs last because it reads Model and adds to Disposables, so both must already
    /// be assigned.
    /// </summary>
    protected CaseFilterListItem(BaseFilterStateModel model, CaseFilterListViewModel viewModel)
    {
        Model = model;
        ViewModel = viewModel;
        Disposables = new CompositeDisposable();

        ItemSelectCommand = ReactiveCommand.Create(OnItemClick);

        SetupProgress();
    }

    protected abstract void OnItemClick();

    public void Dispose()
    {
        Disposables?.Dispose();
    }

    private void SetupProgress()
    {
        if (Model.IsDataCalculationComplete)
        {
            SetItemsProgress();
            return;
        }

        // Only true values pass, so if the flag later goes back to false, the last shown progress
        // stays.
        Model.WhenAnyValue(m => m.IsDataCalculationComplete)
            .Where(it => it)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SetItemsProgress())
            .DisposeWith(Disposables);
    }

    private void SetItemsProgress()
    {
        // Counts are shown as completed over total, e.g. "3/8".
        CompletedItems = $"{Model.CompletedItemsCount}/{Model.TotalItemsCount}";
        CompletedItemsProgress = CalculateProgressValue(Model.TotalItemsCount, Model.CompletedItemsCount);
        CompletedItemsPercentage = Model.CompletedItemsPercentage;
    }

    /// <summary>
    /// Integer percentage, rounded down: 3 of 8 gives 300 / 8 = 37. A total of zero yields 0
    /// instead of dividing by zero.
    /// </summary>
    private static int CalculateProgressValue(int totalCount, int count)
    {
        return totalCount == 0
            ? 0
            : 100 * count / totalCount;
    }
}
