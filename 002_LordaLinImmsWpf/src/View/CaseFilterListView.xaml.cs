/*
 * Navigation panel listing case statuses and symptoms as filter rows, each list with a toggle
 * switch that shows or hides it. Each time the view model changes, the view binds the title texts
 * and mirrors the view model's two section flags onto the switches and the list visibility. It
 * rebuilds the row collections whenever the model's lists change and forwards switch Checked and
 * Unchecked events to the view model's switch commands. Hiding the view invokes
 * CloseWindowCommand.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "NavigationView.CaseFilterContent")]
public partial class CaseFilterListView : UserControlView<CaseFilterListViewModel>
{
    /// <summary>
    /// The collections outlive view model changes and are refilled in place, so each list keeps the
    /// same ItemsSource instance.
    /// </summary>
    private readonly IObservableCollection<CaseStatusFilterItem> caseStatusItems
        = new ObservableCollectionExtended<CaseStatusFilterItem>();

    private readonly IObservableCollection<CaseSymptomFilterItem> caseSymptomItems
        = new ObservableCollectionExtended<CaseSymptomFilterItem>();

    public CaseFilterListView()
    {
        InitializeComponent();
        IsVisibleChanged += OnVisibilityChanged;
    }

    public override void Dispose()
    {
        IsVisibleChanged -= OnVisibilityChanged;
        base.Dispose();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // Blank or whitespace titles are skipped, leaving the previous text shown.
        ViewModel?.WhenAnyValue(x => x.Title)
            .Where(title => !string.IsNullOrWhiteSpace(title))
            .Subscribe(title => Title.Text = title)
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(x => x.CaseStatusText)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .BindTo(this, it => it.CaseStatusTextBlock.Text)
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(x => x.IssueTypeText)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .BindTo(this, it => it.IssueTypeTextBlock.Text)
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.CaseStatusSectionEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isEnabled =>
            {
                // Only a differing value is written; that write raises Checked or Unchecked, which
                // the handlers below turn into a call of CaseStatusSwitchChanged.
                if (CaseStatusToggleSwitchButton.IsChecked != isEnabled)
                {
                    CaseStatusToggleSwitchButton.IsChecked = isEnabled;
                }
            })
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.IssueTypeSectionEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(isEnabled =>
            {
                if (IssueTypeToggleSwitchButton.IsChecked != isEnabled)
                {
                    IssueTypeToggleSwitchButton.IsChecked = isEnabled;
                }
            })
            .DisposeWith(disposables);

        // A change of either flag reruns UpdateUi, which reads both flags back from the view
        // model.
        ViewModel?.WhenAnyValue(vm => vm.CaseStatusSectionEnabled, vm => vm.IssueTypeSectionEnabled)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateUi())
            .DisposeWith(disposables);

        ViewModel?.WhenAnyValue(vm => vm.Model.CaseStatuses)
            .Where(it => it != null)
            .Subscribe(statusModels =>
            {
                // Every emission rebuilds all rows, so each new CaseStatusFilterItem reads the
                // currently selected status id in its constructor.
                caseStatusItems.Clear();

                caseStatusItems.Load(
                    statusModels.Select(model => new CaseStatusFilterItem(model, ViewModel)));
            })
            .DisposeWith(disposables);

        CaseStatusList.ItemsSource = caseStatusItems;

        // ToggleSelectedSymptomsChanged serves only as a trigger: when it changes, the rows are
        // rebuilt and each CaseSymptomFilterItem re-reads SelectedSymptomIds; Item1 is the symptom
        // list.
        ViewModel?.WhenAnyValue(
                vm => vm.Model.CaseSymptoms,
                vm => vm.Model.ToggleSelectedSymptomsChanged)
            .Where(it => it.Item1 != null)
            .Subscribe(symptomModels =>
            {
                caseSymptomItems.Clear();

                caseSymptomItems.Load(
                    symptomModels.Item1.Select(model => new CaseSymptomFilterItem(model, ViewModel)));
            })
            .DisposeWith(disposables);

        CaseSymptomList.ItemsSource = caseSymptomItems;

        // The event forwarding below needs a non-null view model to target with InvokeCommand.
        if (ViewModel is null)
        {
            return;
        }

        // Checked maps to true and Unchecked to false, and that value is passed as the parameter
        // of the matching switch command.
        CaseStatusToggleSwitchButton.Events().Checked
            .Select(_ => true)
            .InvokeCommand(ViewModel, vm => vm.CaseStatusSwitchChanged)
            .DisposeWith(disposables);

        CaseStatusToggleSwitchButton.Events().Unchecked
            .Select(_ => false)
            .InvokeCommand(ViewModel, vm => vm.CaseStatusSwitchChanged)
            .DisposeWith(disposables);

        IssueTypeToggleSwitchButton.Events().Checked
            .Select(_ => true)
            .InvokeCommand(ViewModel, vm => vm.CaseTypeSwitchChanged)
            .DisposeWith(disposables);

        IssueTypeToggleSwitchButton.Events().Unchecked
            .Select(_ => false)
            .InvokeCommand(ViewModel, vm => vm.CaseTypeSwitchChanged)
            .DisposeWith(disposables);
    }

    /// <summary>
    /// Each list shows only while its section flag is on; collapsing it keeps its rows.
    /// </summary>
    private void UpdateUi()
    {
        if (ViewModel is null)
        {
            return;
        }

        CaseStatusList.Visibility = ViewModel.CaseStatusSectionEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;

        CaseSymptomList.Visibility = ViewModel.IssueTypeSectionEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Only becoming hidden invokes CloseWindowCommand; becoming visible does nothing.
    /// </summary>
    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            return;
        }

        ViewModel?.CloseWindowCommand.InvokeCommand();
    }
}
