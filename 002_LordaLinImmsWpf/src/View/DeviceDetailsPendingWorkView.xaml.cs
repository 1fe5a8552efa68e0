/*
 * Shows a device's pending work: a workflow button, an optional tasks button, one workflow item
 * per pending task, and one action button per available transition plus an optional Update button.
 * Each non-null model is applied on the UI thread, and both containers are cleared and rebuilt
 * each time. Task items call ShowTaskCommand with the task id. Transition buttons call
 * ShowCreateUpdateFormCommand with the transition id, and the Update button calls it with no
 * parameter.
 */
using LordaLin.Imms.Wpf.View.Layouts;
using StringExtensions = LordaLin.Imms.Wpf.Extensions.StringExtensions;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceDetailsPendingWorkView : UserControlView<DeviceDetailsPendingWorkViewModel>
{
    public DeviceDetailsPendingWorkView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        if (ViewModel is not { } viewModel)
        {
            return;
        }

        viewModel
            .WhenAnyValue(it => it.Model)
            .Where(it => it is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateUi)
            .DisposeWith(disposables);

        // The optional tasks open with no button location, as when they are opened from code.
        this.BindCommand(viewModel, vm => vm.ShowWorkflowCommand, v => v.WorkflowButton)
            .DisposeWith(disposables);
        // The last argument is the command parameter stream; Observable.Return emits Point.Zero,
        // so that is the value each click passes.
        this.BindCommand(viewModel, vm => vm.ShowOptionalTasksCommand, v => v.OptionalTasksButton, Observable.Return(Microsoft.Maui.Graphics.Point.Zero))
            .DisposeWith(disposables);
    }

    private void UpdateUi(EntityPendingWorkModel model)
    {
        if (ViewModel is not { } viewModel)
        {
            return;
        }

        // The text is set even when the button is collapsed.
        WorkflowButton.Content = model.WorkflowText;
        WorkflowButton.Visibility = model.IsWorkflowVisible ? Visibility.Visible : Visibility.Collapsed;
        OptionalTasksButton.Visibility = model.AreOptionalTasksVisible ? Visibility.Visible : Visibility.Collapsed;

        PendingWorkContainer.Children.Clear();

        foreach (var task in model.Tasks)
        {
            var layout = new WorkflowListItemLayout(task, true);
            // The foreach variable is fresh on each iteration, so each handler opens its own task
            // rather than the last one.
            layout.Click += (sender, args) =>
            {
                // The point argument is always the default point, of the core's (Maui) Point type
                // that the command takes.
                viewModel.ShowTaskCommand
                    .InvokeCommand((task.Id, Microsoft.Maui.Graphics.Point.Zero));
            };
            PendingWorkContainer.Children.Add(layout);
        }

        ActionsContainer.Children.Clear();

        foreach (var transition in model.Transitions)
        {
            var button = new RadButton
            {
                Content = StringExtensions.Capitalize(transition.Name),
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
            };

            button.Click += (sender, args) => { viewModel.ShowCreateUpdateFormCommand.InvokeCommand(transition.Id); };

            ActionsContainer.Children.Add(button);
        }

        if (model.IsUpdateButtonVisible)
        {
            var button = new RadButton
            {
                Content = StringExtensions.Capitalize(AppResources.Update),
                Style = (Style)ActionsContainer.FindResource("ActionButtonStyle")
            };

            // No transition id is passed here, which is how this button differs from the
            // transition buttons that use the same command.
            button.Click += (sender, args) => { viewModel.ShowCreateUpdateFormCommand.InvokeCommand(); };

            ActionsContainer.Children.Add(button);
        }
    }
}
