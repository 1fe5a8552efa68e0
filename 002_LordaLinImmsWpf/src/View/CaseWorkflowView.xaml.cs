/*
 * Draws a case's workflow as a stack of controls built in code. Each visible section gets a
 * header, then its tasks and state updates, then an optional transition button and optional tasks.
 * Any change to WorkflowModels, or HasNoWorkflows becoming true, rebuilds the whole stack. The
 * completed milestones switch works both ways: the view model's value sets the switch, and its
 * Checked and Unchecked events send true or false to a command. WorkflowDisplayPolicy decides
 * which sections show and which clicks and buttons are allowed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId="NavigationView.NavRightView", Tag="RightFrame")]
public partial class CaseWorkflowView : UserControlView<CaseWorkflowViewModel> {
    public CaseWorkflowView() {
        this.InitializeComponent();
    }

    protected override void OnViewModelChanged(System.Reactive.Disposables.CompositeDisposable disposables) {
        base.OnViewModelChanged(disposables);

        this.CompletedMilestonesTextBlock.Text = Imms.ViewModels.BaseWorkflowViewModel.CompletedMilestonesText;

        // Every change set triggers a full rebuild rather than an incremental update of the
        // affected items.
        this.ViewModel?.WorkflowModels
            .Connect()
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(_ => this.UpdateAllWorkList())
            .DisposeWith(disposables);

        // Only true values pass, so the stack is redrawn when workflows disappear and old sections
        // do not linger.
        this.ViewModel?
            .WhenAnyValue(vm => vm.HasNoWorkflows)
            .Where(it => it)
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(_ => this.UpdateAllWorkList())
            .DisposeWith(disposables);

        this.ViewModel?
            .WhenAnyValue(vm => vm.IsShowingCompletedMilestones)
            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
            .Subscribe(isChecked => this.CompletedMilestonesSwitchButton.IsChecked = isChecked)
            .DisposeWith(disposables);

        // Captures a non-null view model as the target for both switch commands; with no view
        // model the switch is left unbound.
        if (this.ViewModel is { } viewModel) {
            this.CompletedMilestonesSwitchButton
                .Events().Checked
                .Select(_ => true)
                .InvokeCommand(viewModel, vm => vm.CompletedMilestonesSwitchChangedCommand)
                .DisposeWith(disposables);
            
            this.CompletedMilestonesSwitchButton
                .Events().Unchecked
                .Select(_ => false)
                .InvokeCommand(viewModel, vm => vm.CompletedMilestonesSwitchChangedCommand)
                .DisposeWith(disposables);
        }
    }

    private void UpdateAllWorkList() {
        if (this.ViewModel == null)
            return;

        // Each rebuild starts from an empty container, and the click handlers attached below go
        // away with the removed controls.
        this.WorkflowContainer.Children.RemoveAll();
        // The policy is derived from the current items and CanUpdateCase, so permission changes
        // only show after the next rebuild.
        var policyResult = WorkflowDisplayPolicy.Create(
            this.ViewModel.WorkflowModels.Items,
            this.ViewModel.CanUpdateCase);

        foreach (var model in policyResult.VisibleSections) {
            // Sections with a visible activity colour get a coloured header; the converter turns
            // the ARGB value into a brush.
            if (model.IsActivityColorVisible) {
                var layout = new SectionHeaderStatusColorLayout();
                var brush = (System.Windows.Media.SolidColorBrush)new ArgbToSolidColorBrushConverter()
                    .Convert(model.ActivityArgbColor, typeof(System.Windows.Media.SolidColorBrush), null, System.Globalization.CultureInfo.InvariantCulture);
                layout.SetHeader(model.Activity, brush!);
                this.WorkflowContainer.Children.Add(layout);
            }
            else {
                var header = new SectionHeaderLayout();
                header.SetHeader(model.Activity);
                this.WorkflowContainer.Children.Add(header);
            }

            foreach (var taskModel in model.Tasks) {
                // Click handlers are attached only when items may be opened; Point.Empty is sent
                // as the position.
                var taskLayout = new WorkflowListItemLayout(taskModel, policyResult.CanOpenWorkflowItems);
                if (policyResult.CanOpenWorkflowItems)
                    taskLayout.Click += (sender, args) => this.ViewModel?.TaskClickedCommand.InvokeCommand((taskModel, System.Drawing.Point.Empty));
                this.WorkflowContainer.Children.Add(taskLayout);
            }

            foreach (var stateUpdateModel in model.StateUpdates) {
                var stateUpdateLayout = new WorkflowListItemLayout(stateUpdateModel, policyResult.CanOpenWorkflowItems);
                if (policyResult.CanOpenWorkflowItems)
                    stateUpdateLayout.Click += (sender, args) => this.ViewModel?.StateUpdateClickedCommand.InvokeCommand((stateUpdateModel, System.Drawing.Point.Empty));
                this.WorkflowContainer.Children.Add(stateUpdateLayout);
            }

            // A section shows a transition button only if the policy allows transitions and the
            // section has one.
            if (policyResult.CanCreateTransitions && model.Transition is not null) {
                var transitionButton = new RadButton {
                    Content = model.Transition.Name
                };
                
                // Inactive transitions still get a click handler and only change appearance; if
                // the resource is not a Style, the default style stays.
                if (!model.Transition.IsActive) {
                    var inactiveStyle = this.FindResource("InactiveButtonStyle") as Style;
                    if (inactiveStyle is not null) {
                        transitionButton.Style = inactiveStyle;
                    }
                }

                transitionButton.Click += (sender, args) => this.ViewModel?.CreateTransitionCommand.InvokeCommand(model.Transition);
                this.WorkflowContainer.Children.Add(transitionButton);
            }

            if (policyResult.CanCreateOptionalTasks) {
                foreach (var taskTemplateModel in model.OptionalTasks) {
                    // Optional tasks are always built as openable, since this branch runs only
                    // when optional tasks may be created.
                    var optionalTaskLayout = new WorkflowListItemLayout(taskTemplateModel, true);
                    optionalTaskLayout.Click += (sender, args) => this.ViewModel?.OptionalTaskClickedCommand.InvokeCommand((taskTemplateModel, System.Drawing.Point.Empty));
                    this.WorkflowContainer.Children.Add(optionalTaskLayout);
                }
            }
        }
    }
}
