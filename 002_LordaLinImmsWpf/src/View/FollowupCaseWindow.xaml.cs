using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;

using Telerik.Windows.Controls;

using LordaLin.Imms.Utilities;
using LordaLin.Imms.Models;

using DynamicData.Binding;
using LordaLin.Imms.Wpf.Utilities;

using static LordaLin.Imms.Utilities.ReactiveCommandExtensions;

using TaskCase = LordaLin.Imms.Models.TaskCaseListModel;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// The follow up case list window
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FollowupCaseWindow)}", Modal = true)]
	public sealed partial class FollowupCaseWindow: WindowView<ViewModels.FollowupCaseViewModel>
	{
		/// <summary>
		/// This collection is the main-thread mirror of the view model's case list and stays the
		/// list's items source.
		/// </summary>
		private readonly IObservableCollection<TaskCase> cases = new ObservableCollectionExtended<TaskCase>();
		private readonly RadListBoxSelectionHandler<TaskCase> selectionHandler;

		/// <summary>
		/// Initializes a new instance of the FollowupCaseWindow class
		/// </summary>
		public FollowupCaseWindow()
		{
			InitializeComponent();
			// Items match by Id, so a refreshed case object with the same Id keeps its selection;
			// reselecting the same case does not clear it.
			selectionHandler = new RadListBoxSelectionHandler<TaskCase>(
				CaseList, (x, y) => x?.Id == y?.Id, allowSameSelection: false);
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);
			if (ViewModel is null)
			{
				return;
			}

			// Binding on the main thread lets the list control observe changes that the view model
			// makes on other threads.
			ViewModel.Model.Cases.BindOnMainThread(cases, disposables);
			CaseList.ItemsSource = cases;

			// The handler is replaced on each view model change, so only the current view model
			// receives selections.
			selectionHandler.SelectionChanged = model =>
			{
				if (ViewModel is null)
				{
					return;
				}
				ViewModel.SelectCaseCommand.InvokeCommand(model);
			};

			// A new follow-up case instead of one of the listed cases, offered when the user may
			// create cases.
			this.BindCommand(ViewModel, vm => vm.CreateCaseCommand, v => v.CreateCaseButton)
				.DisposeWith(disposables);
			this.OneWayBind(ViewModel, vm => vm.Model.CanCreateCase, v => v.CreateCaseButton.Visibility,
					canCreate => canCreate ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
				.DisposeWith(disposables);
		}
	}
}
