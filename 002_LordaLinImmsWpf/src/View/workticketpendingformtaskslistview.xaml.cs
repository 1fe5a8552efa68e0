/*
 * Builds a panel of pending form tasks, with one section header per workflow model followed by its
 * tasks and then its optional tasks. Any change to WorkflowModels triggers a full rebuild on the
 * UI thread, not an incremental update. The header text is bound separately. Items respond to
 * clicks only when CanUpdate was true at the time of the rebuild.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Utilities;
using System.Windows.Controls;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>LordaLin.Imms.Wpf.View.WorkTicketPendingFormTasksListView</summary>
	[ContentPresentation(ContentId = "WorkTicketPendingFormTasksWindow.WorkTicketPendingFormTasksContent")]
	public partial class WorkTicketPendingFormTasksListView
		: UserControlView<WorkTicketPendingFormTasksListViewModel>
	{
		public WorkTicketPendingFormTasksListView()
		{
			InitializeComponent();
		}

		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			if (ViewModel is not null)
			{
				// Each change set, whatever its size, rebuilds the whole panel through UpdateUi.
				ViewModel.WorkflowModels
					.Connect()
					.ObserveOn(RxApp.MainThreadScheduler)
					.Subscribe(_ => UpdateUi())
					.DisposeWith(disposables);
			}

			if (ViewModel is not null)
			{
				// Blank or whitespace header values are skipped, so the previous text stays.
				ViewModel
					.WhenAnyValue(vm => vm.HeaderText)
					.Where(it => !string.IsNullOrWhiteSpace(it))
					.ObserveOn(RxApp.MainThreadScheduler)
					.BindTo(HeaderTextBlock, it => it.Text)
					.DisposeWith(disposables);
			}
		}

		private void UpdateUi()
		{
			if (ViewModel is null)
				return;

			// Clearing first keeps each rebuild from appending duplicates of the earlier items.
			PendingFormTasksContainer.Children.RemoveAll();
			foreach (var model in ViewModel.WorkflowModels.Items)
			{
				var header = new SectionHeaderLayout();
				// For example, an Activity of "Inspection" gives FormsFor followed by a space and
				// "Inspection".
				header.SetHeader(AppResources.FormsFor + " " + model.Activity);
				PendingFormTasksContainer.Children.Add(header);

				foreach (var taskModel in model.Tasks)
				{
					// CanUpdate is read now, so a later change has no effect until the next
					// rebuild.
					var taskLayout = new WorkflowListItemLayout(taskModel, ViewModel.CanUpdate);
					if (ViewModel.CanUpdate)
					{
						// The command receives the task with a default (0,0) point.
						taskLayout.Click += (_, _) =>
							ViewModel.TaskClickedCommand.InvokeCommand((taskModel, default(System.Drawing.Point)));
					}

					PendingFormTasksContainer.Children.Add(taskLayout);
				}

				// Optional templates follow the regular tasks under the same header and use the
				// same CanUpdate gating.
				foreach (var taskTemplateModel in model.OptionalTasks)
				{
					var taskLayout = new WorkflowListItemLayout(taskTemplateModel, ViewModel.CanUpdate);
					if (ViewModel.CanUpdate)
					{
						taskLayout.Click += (_, _) =>
							ViewModel.OptionalTaskClickedCommand.InvokeCommand((taskTemplateModel, default(System.Drawing.Point)));
					}

					PendingFormTasksContainer.Children.Add(taskLayout);
				}
			}
		}
	}
}
