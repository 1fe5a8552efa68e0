/*
 * Lists a form's related cases. The model's RelatedCases are mirrored into a local collection on
 * the UI thread, and that collection is the list box's source. Picking a case invokes
 * ShowRelatedCaseCommand and then clears the selection. The create-field-case button is bound to
 * its command and shown only when the model allows it.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;

using Telerik.Windows.Controls;

using DynamicData.Binding;
using TaskCase = LordaLin.Imms.Models.TaskCaseListModel;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;

using static LordaLin.Imms.Utilities.ReactiveCommandExtensions;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// The related case list window
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FormCasesWindow)}", Modal = true)]
	public sealed partial class FormCasesWindow: WindowView<ViewModels.FormCasesViewModel>
	{
		/// <summary>
		/// This collection is the list box's item source. It is filled only through
		/// BindOnMainThread.
		/// </summary>
		private readonly IObservableCollection<TaskCase> relatedCases = new ObservableCollectionExtended<TaskCase>();
		/// <summary>
		/// The handler compares cases by Id, so two cases with equal Ids, or two nulls, count as
		/// the same item.
		/// </summary>
		private readonly RadListBoxSelectionHandler<TaskCase> selectionHandler;

		/// <summary>
		/// Initializes a new instance of the FormCasesWindow class
		/// </summary>
		public FormCasesWindow()
		{
			InitializeComponent();
			// This must follow InitializeComponent, because CaseList only exists after that call.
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

			// Only items present at bind time get ShowMore set. Items added later are not touched
			// here.
			ViewModel.Model.RelatedCases.Items.ForAll(it => it.ShowMore = true);

			ViewModel.Model.RelatedCases.BindOnMainThread(relatedCases, disposables);
			CaseList.ItemsSource = relatedCases;

			// Each view-model change replaces the handler. ViewModel is checked again at selection
			// time because it may have become null since binding.
			selectionHandler.SelectionChanged = model =>
			{
				if (ViewModel is null)
				{
					return;
				}
				ViewModel.ShowRelatedCaseCommand.InvokeCommand(model);
				// The list is left with no selection after each pick.
				CaseList.SelectedItem = null;
			};

			// Creates a case from a field of the form: the window closes and the form's fields
			// offer their create-case action.
			this.BindCommand(ViewModel, vm => vm.CreateFieldCaseCommand, v => v.CreateFieldCaseButton)
				.DisposeWith(disposables);
			// A false value maps to Collapsed, so the hidden button takes no space in the layout.
			this.OneWayBind(ViewModel, vm => vm.Model!.CanCreateFieldCase, v => v.CreateFieldCaseButton.Visibility,
					canCreate => canCreate ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
				.DisposeWith(disposables);
		}
	}
}
