/*
 * Shows one button per transition of the case model, plus an optional Update button. The button
 * list is rebuilt on the UI thread each time Model changes. Transition buttons pass their own
 * transition to TransitionCaseCommand, and Update calls UpdateCaseCommand without a parameter.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

using static LordaLin.Imms.Utilities.ReactiveCommandExtensions;
using ReactiveUI;
using System.Reactive.Linq;

namespace LordaLin.Imms.Wpf.View
{
	/// <summary>
	/// The case actions window
	/// </summary>
	/// 
	[WindowPresentation(WindowId = $"{nameof(FormCaseActionsWindow)}", Modal = true)]
	public sealed partial class FormCaseActionsWindow: WindowView<ViewModels.FormCaseActionsViewModel>
	{
		/// <summary>
		/// Initializes a new instance of the FormCaseActionsWindow class
		/// </summary>
		public FormCaseActionsWindow()
		{
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnViewModelChanged(CompositeDisposable disposables)
		{
			base.OnViewModelChanged(disposables);

			ViewModel?.WhenAnyValue(vm => vm.Model)
			.ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(
			it =>
			{
				UpdateUi();
			})
			.DisposeWith(disposables);
		}

		private void UpdateUi()
		{
			// No null filter precedes this subscription, so a null model reaches here and leaves
			// the old buttons in place.
			if (ViewModel?.Model is null)
			{
				return;
			}
			// Old buttons are removed first so the list reflects only the current model's
			// transitions.
			ActionListContainer.Children.RemoveAll();

			foreach (var model in ViewModel.Model.Transitions)
			{
				var button = new RadButton()
				{
					Content = model.Name
				};
				// The foreach variable is fresh for each iteration, so each button passes its own
				// transition. For example, with three transitions, the second button sends the
				// second transition.
				button.Click += (_, _) => ViewModel.TransitionCaseCommand.InvokeCommand(model);
				ActionListContainer.Children.Add(button);
			}

			// Update is appended after all transitions. Its 8-unit top and bottom margin sets it
			// apart from them.
			if (ViewModel.Model.CanCreateUpdate)
			{
				var button = new RadButton()
				{
					Content = AppResources.Update,
					Margin = new Thickness(0, 8, 0, 8)
				};
				button.Click += (_, _) => ViewModel.UpdateCaseCommand.InvokeCommand();
				ActionListContainer.Children.Add(button);
			}
		}
	}
}
