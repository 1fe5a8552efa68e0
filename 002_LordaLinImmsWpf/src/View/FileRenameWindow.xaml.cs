/*
 * Hosts the rename form. It keeps the error list in step with the model's messages, starts the
 * model's change monitoring, and gives the name entry a clear button. The null-conditional calls
 * skip the whole subscription and monitoring chain when ViewModel is null. The clear button is
 * still set up in that case.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;

using ReactiveUI;

using Telerik.Windows.Controls;


namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// The file rename window
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FileRenameWindow)}", Modal = true)]
	public sealed partial class FileRenameWindow: BaseFormWindow<ViewModels.FileRenameViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the FileRenameWindow class
		/// </summary>
		public FileRenameWindow()
		{
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			ViewModel?.WhenAnyValue(vm => vm.Model.ErrorMessages)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(
			it =>
			{
				UpdateErrorMessages();
			})
			.DisposeWith(disposables);

			ViewModel?.Model.StartChangeMonitoring();

			// This runs on every view-model change. Each run replaces the clear command, so only
			// the latest one is active.
			NameTextEntryLayout.EntryValueLayout.IsClearButtonVisible = true;
			// Clearing sets the field's value to an empty string rather than null.
			NameTextEntryLayout.EntryValueLayout.ClearCommand = new DelegateCommand(
				it => NameTextEntryLayout.EntryValueLayout.TextInputField.Value = string.Empty);
		}

		private void UpdateErrorMessages()
		{
			if (ViewModel is null)
			{
				return;
			}
			ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
			var hasErrors = ViewModel.Model.ErrorMessages.Any();
			if (hasErrors)
			{
				// Scrolling happens only when at least one error message exists.
				ScrollViewer.ScrollToBottom();
			}
		}
	}
}
