/*
 * Builds the device workflow list in code. Whenever the view model's workflow collection changes,
 * or HasNoWorkflows turns true, the container is cleared and refilled. Each visible section gets a
 * header followed by its tasks, state updates, transition button and optional tasks. A
 * WorkflowDisplayPolicy, built from the current items and CanUpdateDevice, decides which sections
 * appear and which parts respond to clicks. The completed-milestones switch mirrors the view model
 * value, and its Checked and Unchecked events send true or false back through a command. Every
 * subscription is tied to the disposables passed into OnViewModelChanged.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;
using ArgbToSolidColorBrushConverter = LordaLin.Imms.Wpf.Utilities.ArgbToSolidColorBrushConverter;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceWorkflowView : UserControlView<DeviceWorkflowViewModel>
{
    public DeviceWorkflowView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        // The text comes from a static member of BaseWorkflowViewModel, so it is the same for
        // every view model instance.
        CompletedMilestonesTextBlock.Text = BaseWorkflowViewModel.CompletedMilestonesText;

        // Any change set from the workflow collection causes a full rebuild, observed on the main
        // thread because the rebuild creates and adds UI elements.
        ViewModel?.WorkflowModels.Connect()
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(_ => UpdateAllWorkList())
                 .DisposeWith(disposables);

        // Only true values pass, so the list is also rebuilt when the view model reports that
        // there are no workflows.
        ViewModel?.WhenAnyValue(vm => vm.HasNoWorkflows)
                 .Where(it => it)
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(_ => UpdateAllWorkList())
                 .DisposeWith(disposables);

        // This pushes the view model's value into the switch, so the switch reflects a state that
        // the view model changed on its own.
        ViewModel?.WhenAnyValue(vm => vm.IsShowingCompletedMilestones)
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .Subscribe(isChecked => CompletedMilestonesSwitchButton.IsChecked = isChecked)
                 .DisposeWith(disposables);

        // The command bindings below need a non-null view model as their target, unlike the
        // null-conditional chains above.
        if (ViewModel is null)
        {
            return;
        }

        // Checked and Unchecked are mapped to fixed values, so the command always receives the
        // switch's new state.
        CompletedMilestonesSwitchButton.Events()
                                    .Checked
                                    .Select(_ => true)
                                    .InvokeCommand(ViewModel, vm => vm.CompletedMilestonesSwitchChangedCommand)
                                    .DisposeWith(disposables);

        CompletedMilestonesSwitchButton.Events()
                                    .Unchecked
                                    .Select(_ => false)
                                    .InvokeCommand(ViewModel, vm => vm.CompletedMilestonesSwitchChangedCommand)
                                    .DisposeWith(disposables);
    }

    /// <summary>
    /// The method rebuilds from scratch rather than diffing, so earlier elements and their Click
    /// handlers are discarded. Within a section the order is: header, tasks, state updates,
    /// transition button, optional tasks.
    /// </summary>
    private void UpdateAllWorkList()
    {
        if (ViewModel is null)
        {
            return;
        }

        // Clearing first keeps repeated rebuilds from appending duplicate entries.
        WorkflowContainer.Children.RemoveAll();

        var visibilityPolicy = WorkflowDisplayPolicy.Create(ViewModel.WorkflowModels.Items, ViewModel.CanUpdateDevice);

        foreach (var model in visibilityPolicy.VisibleSections)
        {
            // Sections with an activity colour get a header with a colour marker, and the ARGB
            // value is turned into a brush with the invariant culture.
            if (model.IsActivityColorVisible)
            {
                var activityHeader = new SectionHeaderStatusColorLayout();
                var activityColorBrush = (SolidColorBrush)new ArgbToSolidColorBrushConverter().Convert(model.ActivityArgbColor, typeof(SolidColorBrush), null, System.Globalization.CultureInfo.InvariantCulture);
                activityHeader.SetHeader(model.Activity, activityColorBrush);
                WorkflowContainer.Children.Add(activityHeader);
            }
            else
            {
                var activityLayout = new SectionHeaderLayout();
                activityLayout.SetHeader(model.Activity);
                WorkflowContainer.Children.Add(activityLayout);
            }

            foreach (var taskModel in model.Tasks)
            {
                // The policy flag is passed to the item, and a click handler is attached only when
                // the flag is true, so otherwise clicking an entry does nothing.
                var taskLayout = new WorkflowListItemLayout(taskModel, visibilityPolicy.CanOpenWorkflowItems);
                if (visibilityPolicy.CanOpenWorkflowItems)
                {
                    // The command receives the clicked model paired with Point.Zero. Each
                    // iteration captures its own loop variable, so every entry sends its own
                    // model.
                    taskLayout.Click += (sender, args) => ViewModel.TaskClickedCommand.InvokeCommand((taskModel, Microsoft.Maui.Graphics.Point.Zero));
                }
                WorkflowContainer.Children.Add(taskLayout);
            }

            foreach (var stateUpdateModel in model.StateUpdates)
            {
                var stateUpdateLayout = new WorkflowListItemLayout(stateUpdateModel, visibilityPolicy.CanOpenWorkflowItems);
                if (visibilityPolicy.CanOpenWorkflowItems)
                {
                    stateUpdateLayout.Click += (sender, args) => ViewModel.StateUpdateClickedCommand.InvokeCommand((stateUpdateModel, Microsoft.Maui.Graphics.Point.Zero));
                }
                WorkflowContainer.Children.Add(stateUpdateLayout);
            }

            // A button appears only when the policy allows transitions and the section actually
            // has one.
            if (visibilityPolicy.CanCreateTransitions && model.Transition is not null)
            {
                var transitionButton = new RadButton { Content = model.Transition.Name };

                // An inactive transition only changes the button's style, and the click handler
                // below is still attached.
                if (!model.Transition.IsActive && FindResource("InactiveButtonStyle") is Style inactiveStyle)
                {
                    transitionButton.Style = inactiveStyle;
                }

                transitionButton.Click += (sender, args) => ViewModel.CreateTransitionCommand.InvokeCommand(model.Transition);
                WorkflowContainer.Children.Add(transitionButton);
            }

            if (visibilityPolicy.CanCreateOptionalTasks)
            {
                foreach (var taskTemplateModel in model.OptionalTasks)
                {
                    // Optional tasks are always created clickable; whether they are shown is
                    // controlled by CanCreateOptionalTasks rather than CanOpenWorkflowItems.
                    var optionalTaskLayout = new WorkflowListItemLayout(taskTemplateModel, true);
                    optionalTaskLayout.Click += (sender, args) => ViewModel.OptionalTaskClickedCommand.InvokeCommand((taskTemplateModel, Microsoft.Maui.Graphics.Point.Zero));
                    WorkflowContainer.Children.Add(optionalTaskLayout);
                }
            }
        }
    }
}
