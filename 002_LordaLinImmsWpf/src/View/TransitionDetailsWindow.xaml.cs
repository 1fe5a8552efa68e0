/*
 * Modal form window over a TransitionDetailsViewModel that keeps the reason and
 * expected-release-date entries in step with the model. Whenever the view model changes, it
 * subscribes to three model properties, moves their changes onto the UI thread and refreshes the
 * matching controls. It also wires the buttons and entry containers to the view model's commands.
 * Every subscription and binding goes into the disposables handed in by the base class. Model
 * change monitoring starts only after all of this is wired.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Wpf.View;

/// <summary>
/// Interaction logic for TransitionDetailsWindow.xaml
/// </summary>
[WindowPresentation( WindowId = ViewDef.TransitionDetailsWindowId, Modal = true )]
public sealed partial class TransitionDetailsWindow : BaseFormWindow<TransitionDetailsViewModel>
{
	public TransitionDetailsWindow()
	{
		InitializeComponent();
	}

	protected override void OnViewModelChanged( CompositeDisposable disposables )
	{
		base.OnViewModelChanged( disposables );

		// WhenAnyValue emits the current value on subscribe, so each Update method also runs once
		// right away and sets the controls' initial state.
		ViewModel?.WhenAnyValue( vm => vm.Model.ErrorMessages )
			.ObserveOn( RxApp.MainThreadScheduler )
			.Subscribe( it => UpdateErrorMessages() )
			.DisposeWith( disposables );

		ViewModel?.WhenAnyValue( vm => vm.Model.StateReason )
			.ObserveOn( RxApp.MainThreadScheduler )
			.Subscribe( it => UpdateStateReason() )
			.DisposeWith( disposables );

		ViewModel?.WhenAnyValue( vm => vm.Model.ExpectedReleaseDate )
			.ObserveOn( RxApp.MainThreadScheduler )
			.Subscribe( it => UpdateExpectedReleaseDate() )
			.DisposeWith( disposables );

		CancelButton.Click += ( sender, args ) => Close();

		if( ViewModel is { } viewModel )
		{
			// Save validates and confirms the transition (its result is the model; without it the
			// transition is cancelled); the reason opens its picker and its delete clears it; the
			// expected release date is picked into the model, shown and named as the model says.
			this.BindCommand( viewModel, vm => vm.SaveCommand, v => v.SaveButton ).DisposeWith( disposables );
			StateReasonContainer.ClickCommand = viewModel.ShowStateReasonsCommand;
			StateReasonContainer.DeleteCommand = viewModel.DeleteStateReasonCommand;
			ExpectedReleaseDateContainer.DeleteCommand = viewModel.DeleteExpectedReleaseDateCommand;
			ExpectedReleaseDateContainer.Visibility = viewModel.Model.IsExpectedReleaseDateVisible ? Visibility.Visible : Visibility.Collapsed;
			ExpectedReleaseDateContainer.EntryName = viewModel.Model.ExpectedReleaseDateName;
			this.Bind( viewModel, vm => vm.Model.ExpectedReleaseDate, v => v.ExpectedReleaseDateContainer.EntryValue ).DisposeWith( disposables );
		}

		// Runs last, after the subscriptions and bindings exist, and is skipped when there is no
		// view model.
		ViewModel?.Model.StartChangeMonitoring();
	}

	private void UpdateErrorMessages()
	{
		if( ViewModel == null ) return;

		ErrorContainer?.Refresh( ViewModel.Model.ErrorMessages );

		// Scrolls to the end only when there is at least one message; an empty list still goes to
		// Refresh but leaves the scroll position alone.
		if( ViewModel.Model.ErrorMessages.Any() )
		{
			ScrollViewer.ScrollToBottom();
		}
	}

	private void UpdateStateReason()
	{
		if( ViewModel == null ) return;

		StateReasonContainer.Visibility = ViewModel.Model.IsStateReasonAvailable ? Visibility.Visible : Visibility.Collapsed;
		// The label switches between the required and the optional reason text from the app
		// resources.
		StateReasonContainer.EntryName = ViewModel.Model.IsStateReasonRequired ? AppResources.ReasonRequired : AppResources.Reason;
		StateReasonContainer.EntryValue = ViewModel.Model.StateReasonName;
		StateReasonContainer.DeleteButtonVisibility = ViewModel.Model.IsStateReasonDeleteButtonVisible ? Visibility.Visible : Visibility.Collapsed;
	}

	private void UpdateExpectedReleaseDate()
	{
		if( ViewModel == null ) return;

		ExpectedReleaseDateContainer.DeleteButtonVisibility = ViewModel.Model.CanDeleteExpectedReleaseDate ? Visibility.Visible : Visibility.Collapsed;
	}
}
