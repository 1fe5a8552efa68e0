/*
 * Shows a ticket's pending work: a workflow button, an optional tasks button, one row per pending
 * task, and one action button per workflow transition, with an update button after them when
 * allowed. The whole UI is rebuilt from each non-null Model the ViewModel publishes. Clicks go
 * back to ViewModel commands with the task id, the transition id, or no argument for the update
 * button.
 */
using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Extensions;
using LordaLin.Imms.Wpf.View.Layouts;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public sealed partial class WorkTicketDetailsPendingWorkView
{
    public WorkTicketDetailsPendingWorkView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is null)
        {
            return;
        }

        ViewModel.WhenAnyValue(it => it.Model)
            .Where(it => it is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // The optional tasks open with no button location, as when they are opened from code.
        this.BindCommand(ViewModel, vm => vm.ShowWorkflowCommand, v => v.WorkflowButton)
            .DisposeWith(disposables);
        this.BindCommand(ViewModel, vm => vm.ShowOptionalTasksCommand, v => v.OptionalTasksButton, Observable.Return(Microsoft.Maui.Graphics.Point.Zero))
            .DisposeWith(disposables);
    }

    private void UpdateUi(EntityPendingWorkModel model)
    {
        if (ViewModel is null)
        {
            return;
        }

        WorkflowButton.Content = model.WorkflowText;
        // Collapsed hides a button without leaving space in the layout.
        WorkflowButton.Visibility = model.IsWorkflowVisible ? Visibility.Visible : Visibility.Collapsed;
        OptionalTasksButton.Visibility = model.AreOptionalTasksVisible ? Visibility.Visible : Visibility.Collapsed;

        // Old rows are removed along with the click handlers attached to them before the new set
        // is added.
        PendingWorkContainer.Children.Clear();

        foreach (TaskModel task in model.Tasks)
        {
            // CanCreateUpdate is passed to the row and also decides whether the row gets a click
            // handler, so read-only rows do nothing when clicked.
            WorkflowListItemLayout taskControl = new(task, model.CanCreateUpdate);

            if (model.CanCreateUpdate)
            {
                // Unlike the completed view, this passes the task's Id, not the task itself.
                taskControl.Click += delegate { ViewModel.ShowTaskCommand.InvokeCommand((task.Id, Microsoft.Maui.Graphics.Point.Zero)); };
            }

            PendingWorkContainer.Children.Add(taskControl);
        }

        ActionsContainer.Children.Clear();

        foreach (WorkflowListModel.TransitionModel transition in model.Transitions)
        {
            // FindResource throws if no "ActionButtonStyle" is found up the resource tree from
            // ActionsContainer.
            RadButton transitionButton = new() { Content = transition.Name.Capitalize(), Style = (Style)ActionsContainer.FindResource("ActionButtonStyle") };
            // Each button captures its own transition and opens the create/update form for that
            // transition's Id.
            transitionButton.Click += delegate { ViewModel.ShowCreateUpdateFormCommand.InvokeCommand(transition.Id); };
            ActionsContainer.Children.Add(transitionButton);
        }

        // Added after the transitions, so the update button is always last. It opens the form with
        // no transition.
        if (model.IsUpdateButtonVisible)
        {
            RadButton updateButton = new() { Content = AppResources.Update.Capitalize(), Style = (Style)ActionsContainer.FindResource("ActionButtonStyle") };
            updateButton.Click += delegate { ViewModel.ShowCreateUpdateFormCommand.InvokeCommand(); };
            ActionsContainer.Children.Add(updateButton);
        }
    }
}
