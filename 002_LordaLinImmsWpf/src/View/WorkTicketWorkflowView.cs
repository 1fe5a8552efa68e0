/*
 * Builds the right-hand workflow panel: each visible section becomes a header followed by task
 * rows, state update rows, an optional transition button and optional task templates.
 * WorkflowDisplayPolicy decides from the models and CanUpdateWorkTicket what is shown and
 * clickable. The panel is rebuilt from scratch on every workflow collection change or when
 * HasNoWorkflows turns true, and the completed-milestones switch stays in step with the view model
 * both ways.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Diagnostics;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Dialogs;
using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.View.Utilities;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View
{
    [ContentPresentation(ContentId = $"{nameof(NavigationView)}.{nameof(NavigationView.NavRightView)}",
                         Tag = "RightFrame")]
    public partial class WorkTicketWorkflowView : UserControlView<WorkTicketWorkflowViewModel>
    {
        public WorkTicketWorkflowView()
        {
            InitializeComponent();
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            CompletedMilestonesTextBlock.Text = BaseWorkflowViewModel.CompletedMilestonesText;

            // Any change to the workflow collection rebuilds the whole panel; the work is moved to
            // the UI thread because WPF children can only be changed there.
            ViewModel?.WorkflowModels.Connect().ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateAllWorkList()).DisposeWith(disposables);

            // Only a change to true triggers a rebuild; false values are filtered out.
            ViewModel?.WhenAnyValue(vm => vm.HasNoWorkflows).Where(it => it).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateAllWorkList()).DisposeWith(disposables);

            // Setting IsChecked here may raise Checked or Unchecked, which sends the value back
            // through the command below.
            ViewModel?.WhenAnyValue(vm => vm.IsShowingCompletedMilestones).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(isChecked => { CompletedMilestonesSwitchButton.IsChecked = isChecked; })
                .DisposeWith(disposables);

            // The command bindings below need a non-null view model, unlike the null-propagating
            // subscriptions above.
            if (ViewModel == null) {
                return;
            }

            // Checked sends true and Unchecked sends false to the same command, so the view model
            // receives the switch's new state.
            CompletedMilestonesSwitchButton.Events().Checked.Select(args => true)
                .InvokeCommand(ViewModel, vm => vm.CompletedMilestonesSwitchChangedCommand).DisposeWith(disposables);

            CompletedMilestonesSwitchButton.Events().Unchecked.Select(args => false)
                .InvokeCommand(ViewModel, vm => vm.CompletedMilestonesSwitchChangedCommand).DisposeWith(disposables);
        }

        private void UpdateAllWorkList()
        {
            if (ViewModel == null) {
                return;
            }

            // Starts each rebuild from an empty container so earlier rows do not remain.
            WorkflowContainer.Children.RemoveAll();

            // The policy result decides, once per rebuild, which sections appear and whether items
            // can be opened, transitions created and optional tasks offered.
            var result = WorkflowDisplayPolicy.Create(ViewModel.WorkflowModels.Items, ViewModel.CanUpdateWorkTicket);

            foreach (var model in result.VisibleSections) {
                if (model.IsActivityColorVisible) {
                    var statusLayout = new SectionHeaderStatusColorLayout();
                    // Sections with an activity color get a header with a colored icon; the ARGB
                    // value is converted to a brush with the invariant culture.
                    var iconColor = (SolidColorBrush) new ArgbToSolidColorBrushConverter()
                        .Convert(model.ActivityArgbColor, typeof(SolidColorBrush), null, CultureInfo.InvariantCulture);
                    statusLayout.SetHeader(model.Activity, iconColor);
                    WorkflowContainer.Children.Add(statusLayout);
                } else {
                    var statusLayout = new SectionHeaderLayout();
                    statusLayout.SetHeader(model.Activity);
                    WorkflowContainer.Children.Add(statusLayout);
                }

                foreach (var taskModel in model.Tasks) {
                    var workflowItemLayout = new WorkflowListItemLayout(taskModel, result.CanOpenWorkflowItems);

                    if (result.CanOpenWorkflowItems) {
                        workflowItemLayout.Click += delegate (object sender, RoutedEventArgs args) {
                            // The closure captures this iteration's taskModel, so each row opens
                            // its own task; the point passed along is always (0,0).
                            ViewModel.TaskClickedCommand.InvokeCommand((taskModel, new System.Drawing.Point()));
                        };
                    }

                    WorkflowContainer.Children.Add(workflowItemLayout);
                }

                foreach (var stateUpdateModel in model.StateUpdates) {
                    var workflowItemLayout = new WorkflowListItemLayout(stateUpdateModel, result.CanOpenWorkflowItems);

                    if (result.CanOpenWorkflowItems) {
                        workflowItemLayout.Click += delegate (object sender, RoutedEventArgs args) {
                            ViewModel.StateUpdateClickedCommand.InvokeCommand((stateUpdateModel, new System.Drawing.Point()));
                        };
                    }

                    WorkflowContainer.Children.Add(workflowItemLayout);
                }

                // A transition button appears only when the policy allows creating transitions and
                // the section has one.
                if (result.CanCreateTransitions && model.Transition != null) {
                    var transitionButton = new RadButton { Content = model.Transition.Name };

                    // Inactive transitions only get a different style; their click handler is
                    // still attached below.
                    if (!model.Transition.IsActive) {
                        if (FindResource("InactiveButtonStyle") is Style style) {
                            transitionButton.Style = style;
                        }
                    }

                    transitionButton.Click += delegate (object sender, RoutedEventArgs args) {
                        ViewModel.CreateTransitionCommand.InvokeCommand(model.Transition);
                    };

                   WorkflowContainer.Children.Add(transitionButton);
                }

                if (result.CanCreateOptionalTasks) {
                    // Optional task rows are always built as openable, whatever
                    // CanOpenWorkflowItems says, because CanCreateOptionalTasks already gates
                    // them.
                    foreach (var taskTemplateModel in model.OptionalTasks) {
                        var workflowItemLayout = new WorkflowListItemLayout(taskTemplateModel, true);

                        workflowItemLayout.Click += delegate (object sender, RoutedEventArgs args) {
                            ViewModel.OptionalTaskClickedCommand.InvokeCommand((taskTemplateModel, new System.Drawing.Point()));
                        };

                        WorkflowContainer.Children.Add(workflowItemLayout);
                    }
                }
            }
        }
    }
}
