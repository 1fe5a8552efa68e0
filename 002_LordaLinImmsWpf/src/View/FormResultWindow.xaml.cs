/*
 * Shows a form's result. It refreshes the error list on the UI thread whenever the model's
 * messages are replaced, and scrolls to the end when any exist. Afterwards it starts change
 * monitoring. If ViewModel is null, both steps are skipped.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;

using ReactiveUI;


namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// A form window to present a result
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FormResultWindow)}", Modal = true)]
	public sealed partial class FormResultWindow: BaseFormWindow<ViewModels.FormResultViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the FormResultWindow class
		/// </summary>
		public FormResultWindow()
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
		}

		private void UpdateErrorMessages()
		{
			if (ViewModel is null)
			{
				return;
			}
			// The container may be null, in which case only the scroll check runs.
			ErrorContainer?.Refresh(ViewModel.Model.ErrorMessages);
			var hasErrors = ViewModel.Model.ErrorMessages.Any();
			if (hasErrors)
			{
				// Scrolling happens only when at least one message exists.
				ScrollViewer.ScrollToBottom();
			}
		}
	}
}
