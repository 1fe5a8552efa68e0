/*
 * Shows a progress overlay with a message, either a spinner or a progress bar with a percentage,
 * and an optional cancel button. Changes to the view model's ProgressUpdate run UpdateUi, which
 * sets the message and then ApplyIndicatorStyle. A change of IndicatorStyle alone reapplies the
 * style using the latest progress value. A click on Cancel first goes through
 * ConfirmAndCancelIfNeededAsync, and CancelCommand is invoked only when that returns true. Touch
 * handling for the overlay's buttons is registered on activation and unregistered on deactivation.
 */
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;
using System.Threading.Tasks;

namespace LordaLin.Imms.Wpf.View
{
	[ContentPresentation(ContentId = "MainWindow.MainOverlayView")]
	public partial class ProgressOverlayView : UserControlView<ProgressViewModel>
	{
		public ProgressOverlayView()
		{
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			if (ViewModel is null)
			{
				return;
			}

			// Null updates are filtered out, so UpdateUi can read progressUpdate without checks.
			// When ProgressUpdate becomes null, the last message stays on screen.
			ViewModel.WhenAnyValue(vm => vm.ProgressUpdate)
				.Where(model => model != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(UpdateUi)
				.DisposeWith(disposables);

			ViewModel.WhenAnyValue(vm => vm.IndicatorStyle)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(style =>
				{
					// The current ProgressUpdate is read here so that switching style keeps the
					// latest percentage. With no update, the progress value is null, which gives
					// an indeterminate bar.
					ApplyIndicatorStyle(style, ViewModel.ProgressUpdate?.Progress);
				})
				.DisposeWith(disposables);

			ViewModel.WhenAnyValue(vm => vm.DisplayCancelButton)
				.Select(display => display ? Visibility.Visible : Visibility.Collapsed)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(viewState => CancelButton.Visibility = viewState)
				.DisposeWith(disposables);

			// Each click starts one confirmation. The button is disabled while that confirmation
			// is pending and re-enabled in finally. Only a true result is turned into Unit and
			// passed on to CancelCommand.
			CancelButton.Events()
				.Click
				.SelectMany(_ => Observable.FromAsync(async () =>
				{
					CancelButton.IsEnabled = false;
					try
					{
						return await ConfirmAndCancelIfNeededAsync(ViewModel);
					}
					finally
					{
						CancelButton.IsEnabled = true;
					}
				}))
				.Where(shouldCancel => shouldCancel)
				.Select(_ => Unit.Default)
				.ObserveOn(RxApp.MainThreadScheduler)
				.InvokeCommand(this, x => x.ViewModel.CancelCommand)
				.DisposeWith(disposables);
		}

		/// <inheritdoc/>
		protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
		{
			base.OnActivated(disposables);

			RadButtonTouchHelper.RegisterButtonTouchEvents(this);
		}

		/// <inheritdoc/>
		protected override void OnDeactivated()
		{
			// Touch events are unregistered before base deactivation runs, which mirrors the order
			// used in OnActivated.
			RadButtonTouchHelper.UnregisterButtonTouchEvents(this);

			base.OnDeactivated();
		}

		/// <summary>
		/// Returns true without asking when no production cell synchronization is active. If the
		/// user confirms, a full-reload flag is set in the session store, but only if a session and
		/// a store exist. Any exception is reported as ignored and yields false, so the cancel is
		/// not run.
		/// </summary>
		private static async Task<bool> ConfirmAndCancelIfNeededAsync(ProgressViewModel viewModel)
		{
			try
			{
				if (!viewModel.SynchronizationState.IsProductionCellSynchronizationActive)
				{
					return true;
				}

				var shouldCancel = await viewModel.ConfirmationPresenter.Confirm(
					AppResources.CancelProductionCellSyncConfirmTitle,
					AppResources.CancelProductionCellSyncConfirmMessage,
					AppResources.Yes,
					AppResources.No,
					isConfirmButtonPreferredAction: true);

				if (shouldCancel)
				{
					viewModel.HasUserSession.UserSession?.Store?.Set("ProductionCellLoaderNeedsFullReload", true);
				}

				return shouldCancel;
			}
			catch(Exception ex)
			{
				ExceptionHandler.OnIgnoredException(ex);

				return false;
			}
		}

		private void UpdateUi(ProgressUpdate progressUpdate)
		{
			UpdateMessage(progressUpdate.Message, progressUpdate.SecondaryMessage);
			ApplyIndicatorStyle(ViewModel?.IndicatorStyle ?? ProgressIndicatorStyle.Spinner, progressUpdate.Progress);
		}

		private void UpdateMessage(string message, string secondaryMessage)
		{
			// A non-blank secondary message takes precedence. For example, with a message of
			// "Loading" and a secondary message of "Item 3 of 10", the overlay shows "Item 3 of
			// 10". If both are blank, the text block is emptied and collapsed.
			var displayText = !string.IsNullOrWhiteSpace(secondaryMessage) ? secondaryMessage : message;

			if (string.IsNullOrWhiteSpace(displayText))
			{
				Message.Text = string.Empty;
				Message.Visibility = Visibility.Collapsed;
				return;
			}

			Message.Text = displayText;
			Message.Visibility = Visibility.Visible;
		}

		private void ApplyIndicatorStyle(ProgressIndicatorStyle style, int? progressValue)
		{
			// Title row (and its spinner) is hidden in Spinner mode.
			this.MainTitleRow.Visibility = style != ProgressIndicatorStyle.Spinner ? Visibility.Visible : Visibility.Collapsed;

			if(style == ProgressIndicatorStyle.Spinner)
			{
				this.SpinnerContainer.Visibility = Visibility.Visible;
				this.ProgressBar.Visibility = Visibility.Collapsed;
				this.ProgressPercent.Visibility = Visibility.Collapsed;
				return;
			}

			this.SpinnerContainer.Visibility = Visibility.Collapsed;
			this.ProgressBar.Visibility = Visibility.Visible;

			// A progress bar with no value is shown as indeterminate. Its value is reset to 0 and
			// the percentage is hidden.
			if(!progressValue.HasValue)
			{
				this.ProgressBar.IsIndeterminate = true;
				this.ProgressBar.Value = 0;
				this.ProgressPercent.Visibility = Visibility.Collapsed;
				return;
			}

			// Out-of-range values are clamped to 0–100. For example, 130 displays as "100%" and -5
			// displays as "0%".
			var normalizedValue = Math.Clamp(progressValue.Value, 0, 100);

			this.ProgressBar.IsIndeterminate = false;
			this.ProgressBar.Value = normalizedValue;
			this.ProgressPercent.Text = $"{normalizedValue}%";
			this.ProgressPercent.Visibility = Visibility.Visible;
		}
	}
}
