/*
 * Builds a case's pending form task list as a stack of controls, with one section per workflow.
 * Any change to the view model's WorkflowModels source triggers a full rebuild on the UI thread,
 * and the header text follows HeaderText. Clicks on task items reach the view model's task
 * commands only when CanUpdate is true at build time.
 */
namespace LordaLin.Imms.Wpf.View
{
    using System;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using LordaLin.Imms.Utilities;
    using LordaLin.Imms.ViewModels;
    using LordaLin.Imms.Wpf.Utilities;
    using LordaLin.Imms.Wpf.View.Layouts;
    using ReactiveUI;
    using Telerik.Windows.Controls.Map;

    [ContentPresentation(ContentId = "CasePendingFormTasksWindow.CasePendingFormTasksContent")]
    public partial class CasePendingFormTasksListView : UserControlView<CasePendingFormTasksListViewModel>
    {
        public CasePendingFormTasksListView()
        {
            this.InitializeComponent();
        }

        protected override void OnViewModelChanged(CompositeDisposable disposables)
        {
            base.OnViewModelChanged(disposables);

            this.ViewModel?.WorkflowModels
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => this.UpdateUi())
                .DisposeWith(disposables);

            // Blank or whitespace values are skipped, so the previous header text stays visible.
            this.ViewModel?.WhenAnyValue(static vm => vm.HeaderText)
                .Where(static it => !string.IsNullOrWhiteSpace(it))
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this.HeaderTextBlock, static it => it.Text)
                .DisposeWith(disposables);
        }

        private void UpdateUi()
        {
            if (this.ViewModel is null)
            {
                return;
            }

            // The container is rebuilt on every change rather than patched, so controls and click
            // handlers from the last build are discarded first.
            this.PendingFormTasksContainer.Children.RemoveAll();

            // Each workflow adds a header with its Activity, then its required tasks, then its
            // optional tasks.
            foreach (var workflow in this.ViewModel.WorkflowModels.Items)
            {
                var header = new SectionHeaderLayout();
                header.SetHeader(workflow.Activity);
                this.PendingFormTasksContainer.Children.Add(header);

                foreach (var task in workflow.Tasks)
                {
                    var item = new WorkflowListItemLayout(task, this.ViewModel.CanUpdate);
                    // CanUpdate is read when the item is built; a later change only takes effect
                    // on the next rebuild.
                    if (this.ViewModel.CanUpdate)
                    {
                        item.Click += (_, _) => this.ViewModel.TaskClickedCommand.InvokeCommand((task, default));
                    }

                    this.PendingFormTasksContainer.Children.Add(item);
                }

                foreach (var task in workflow.OptionalTasks)
                {
                    var item = new WorkflowListItemLayout(task, this.ViewModel.CanUpdate);
                    if (this.ViewModel.CanUpdate)
                    {
                        // Each handler captures its own loop variable, so a click invokes the
                        // command with that item's task.
                        item.Click += (_, _) => this.ViewModel.OptionalTaskClickedCommand.InvokeCommand((task, default));
                    }

                    this.PendingFormTasksContainer.Children.Add(item);
                }
            }
        }
    }
}
