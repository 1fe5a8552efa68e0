/*
 * Modal window where the user reviews a device task's preceding tasks before continuing. It shows
 * the model's warning, wraps each preceding task model in a row object bound to the task list, and
 * routes the Continue and Cancel clicks to view-model commands. As the user types a description,
 * it suggests matching earlier comments, and it starts the model's change monitoring once all the
 * bindings are in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.AutoSuggestBox;
using TextChangeReason=Telerik.Windows.Controls.AutoSuggestBox.TextChangeReason;
using TextChangedEventArgs=Telerik.Windows.Controls.AutoSuggestBox.TextChangedEventArgs;
using DataObject = LordaLin.Imms.Data.DataObject;

namespace LordaLin.Imms.Wpf.View;

[WindowPresentation(WindowId = "DeviceTaskPreconditionsWindow", Modal = true, OwnerId = "MainWindow")]
public sealed partial class DeviceTaskPreconditionsWindow : BaseFormWindow<DeviceTaskPreconditionsViewModel> {
    /// <summary>
    /// Row wrappers that back PreconditionTaskList; the DynamicData pipeline adds, removes and
    /// moves them as PrecedingTaskModels changes.
    /// </summary>
    private readonly IObservableCollection<DeviceTaskPreconditionsTask> preconditionTasks = new ObservableCollectionExtended<DeviceTaskPreconditionsTask>();

    public DeviceTaskPreconditionsWindow() {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        // Blank warnings are filtered out, so clearing the message leaves the last warning text
        // showing; with no view model nothing is bound.
        ViewModel?.WhenAnyValue(vm => vm.Model.WarningMessage)
            .Where(pt => !string.IsNullOrWhiteSpace(pt))
            .ObserveOn(RxApp.MainThreadScheduler)
            .BindTo(PreconditionWarningTextBlock, it => it.Text)
            .DisposeWith(disposables);

        if (ViewModel == null) return;

        // Each row is built against the current view model; ObserveOn keeps changes to the bound
        // collection on the UI thread.
        ViewModel.Model.PrecedingTaskModels.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Transform(it => new DeviceTaskPreconditionsTask(ViewModel, it))
            .Bind(preconditionTasks)
            .Subscribe()
            .DisposeWith(disposables);
        PreconditionTaskList.ItemsSource = preconditionTasks;

        ContinueButton.Events().Click.Select(_ => Unit.Default).ObserveOn(RxApp.MainThreadScheduler)
            .InvokeCommand(this, x => x.ViewModel!.ContinueCommand)
            .DisposeWith(disposables);
        CancelButton.Events().Click.Select(_ => Unit.Default).ObserveOn(RxApp.MainThreadScheduler)
            .InvokeCommand(this, x => x.ViewModel!.CloseIfNotDirtyCommand)
            .DisposeWith(disposables);

        // Suggestions are recomputed on each text change until OnDeactivated removes the handler;
        // the length limit goes on the inner watermark text box and is skipped if none is found.
        DescriptionAutoCompleteBoxLayout.AutoCompleteBox.TextChanged += RadAutoSuggestBox_TextChanged;
        var descriptionTextBox = DescriptionAutoCompleteBoxLayout.AutoCompleteBox
            .ChildrenOfType<RadWatermarkTextBox>(true).FirstOrDefault();
        if (descriptionTextBox != null) {
            descriptionTextBox.MaxLength = DeviceTaskPreconditionsViewModel.DescriptionMaxLength;
        }

        ViewModel.Model.StartChangeMonitoring();
    }

    protected override void OnDeactivated() {
        DescriptionAutoCompleteBoxLayout.AutoCompleteBox.TextChanged -= RadAutoSuggestBox_TextChanged;
        base.OnDeactivated();
    }

    private void RadAutoSuggestBox_TextChanged(object? sender, TextChangedEventArgs e) {
        // Choosing a suggestion also raises TextChanged; returning here leaves the shown
        // suggestions as they are.
        if (e.Reason == TextChangeReason.SuggestionChosen) return;
        DescriptionAutoCompleteBoxLayout.AutoCompleteBox.ItemsSource = GetPreviousValuesByText(DescriptionAutoCompleteBoxLayout.AutoCompleteBox.Text);
    }

    /// <summary>
    /// Returns nothing without a view model, all PreviousCommentValues for null or whitespace text,
    /// otherwise values containing the text case-insensitively, e.g. "seal" matches "Replace SEAL
    /// ring".
    /// </summary>
    private IEnumerable<string> GetPreviousValuesByText(string? searchText) {
        if (ViewModel == null) return [];
        if (!string.IsNullOrWhiteSpace(searchText)) return ViewModel.PreviousCommentValues.Where(previousValue => previousValue.Contains(searchText, StringComparison.OrdinalIgnoreCase));

        return ViewModel.PreviousCommentValues;
    }
}

/// <summary>
/// Row model for one preceding task: IsSelectable is fixed at construction, while IsSelected
/// follows SelectedTaskIds until the row is disposed.
/// </summary>
public sealed class DeviceTaskPreconditionsTask : DataObject, IDisposable
{
    private readonly DeviceTaskPreconditionsViewModel viewModel;
    private readonly CompositeDisposable disposables;
    private bool isSelected;

    public TaskModel TaskModel { get; }
    public bool IsSelectable { get; }

    public bool IsSelected {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }

    public DeviceTaskPreconditionsTask(DeviceTaskPreconditionsViewModel viewModel, TaskModel taskModel) {
        this.viewModel = viewModel;
        TaskModel = taskModel;
        disposables = new CompositeDisposable();
        TaskClickCommand = viewModel.TaskClickCommand;
        IsSelectable = viewModel.Model.SelectableTaskIds.Contains(taskModel.Id);
        // Any change to SelectedTaskIds re-reads the whole set for this Id; the direct call below
        // sets the value at once, before the UI-thread notification arrives.
        viewModel.Model.SelectedTaskIds.Connect()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => SetSelected(taskModel))
            .DisposeWith(disposables);
        SetSelected(taskModel);
    }

    public void Dispose() {
        disposables?.Dispose();
    }

    private void SetSelected(TaskModel taskModel) {
        IsSelected = viewModel.Model.SelectedTaskIds.Items.Contains(taskModel.Id);
    }

    public IReactiveCommand TaskClickCommand { get; }
}
