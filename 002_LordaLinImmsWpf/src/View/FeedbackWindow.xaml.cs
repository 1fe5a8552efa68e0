/*
 * Hosts the feedback form. Whenever a non-null model arrives, it rebuilds the files section.
 * Whenever the model's error messages change, it refreshes the error list. Both subscriptions run
 * on the UI thread and are tied to the disposables passed in, so they end together with this
 * view-model binding. Change monitoring on the model starts only after both subscriptions exist.
 */
using System.Windows;

using System.Reactive.Disposables;
using System;

using LordaLin.Imms.Wpf.View.Layouts;
using LordaLin.Imms.Wpf.Utilities;


using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// A form window for entering feedback on a task
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FeedbackWindow)}", Modal = true)]
	public sealed partial class FeedbackWindow: BaseFormWindow<ViewModels.FeedbackViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the FeedbackWindow class
		/// </summary>
		public FeedbackWindow()
		{
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);
			// Every later step dereferences ViewModel, so a null view model sets up nothing.
			if (ViewModel is null)
			{
				return;
			}

			// WhenAnyValue emits the current value at once, so the files section is built on bind
			// and again each time Model is replaced.
			ViewModel.WhenAnyValue(vm => vm.Model)
			.Where(model => model is not null)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(
			it =>
			{
				// The disposables go to the files layout so that its own subscriptions end with
				// this binding.
				UpdateUi(disposables);
			})
			.DisposeWith(disposables);

			// Fires when either Model or its ErrorMessages property is replaced.
			ViewModel.WhenAnyValue(vm => vm.Model.ErrorMessages)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(
			it =>
			{
				UpdateErrorMessages();
			})
			.DisposeWith(disposables);

			ViewModel.Model.StartChangeMonitoring();
		}

		private void UpdateUi(CompositeDisposable disposables)
		{
			if (ViewModel?.Model is null)
			{
				return;
			}

			// Clearing first keeps exactly one files layout when the model changes several times.
			FilesSection.Children.Clear();

			// Only the plain file controls are offered, because photo, multi-photo and video
			// capture are switched off.
			FilesSection.Children.Add(
				new UpdateFilesLayout(
					ViewModel.FormFileManager,
					ViewModel.Model.Files,
					disposables,
					showTakePhoto: false,
					showMultiPhoto: false,
					showTakeVideo: false));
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
				// Runs only when at least one message exists. With an empty list, the scroll
				// position stays where it was.
				ScrollViewer.ScrollToBottom();
			}
		}
	}
}
