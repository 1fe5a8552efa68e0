/*
 * Opens the device "go to" screen in the right frame. It first rebuilds a back stack from the
 * device details and go-to entries already recoverable there. Existing entries are relinked so
 * that each one carries the stack beneath it. A go-to entry left on top is dropped before
 * navigating.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides helper extensions to change destination to add go to action.
/// </summary>
public interface IHasGoToOptions
{
	public void DisplayGoToOptions(IViewModelNavigator navigator, DeviceGoToContainerViewModel.Parameter parameter, IImmutableStack<ViewModelBackStackEntry>? newBackStack)
	{
		ArgumentNullException.ThrowIfNull(navigator);
		ArgumentNullException.ThrowIfNull(parameter);

		newBackStack ??= ImmutableStack<ViewModelBackStackEntry>.Empty;

		// The presenter looks for a recoverable stack tagged "RightFrame" that holds either
		// container type. Only entries of those two types are kept from it.
		var existingStack = navigator.ViewPresenter
			.FindRecoverableBackStackByTag("RightFrame"
				, stack => stack
					.Any(it => it.Request.ViewModelType == typeof(DeviceDetailsContainerViewModel)
						|| it.Request.ViewModelType == typeof(DeviceGoToContainerViewModel)))
			?.Where(it => it.Request.ViewModelType == typeof(DeviceDetailsContainerViewModel) || it.Request.ViewModelType == typeof(DeviceGoToContainerViewModel))
			.ToArray();

		if (existingStack is null || !existingStack.Any())
		{
			// With nothing recoverable, the method returns without navigating at all.
			return;
		}

		// Remove any duplicate to keep single one and add them all to stack
		foreach (var it in existingStack.Reverse().SkipLast(1))
		{
			var request = it.Request;
			// This rewrites the existing parameter object in place. The cast throws if the
			// parameter is not a ViewModelBackStackParameter.
			var backStackParameter = (ViewModelBackStackParameter)request.Parameter!;
			backStackParameter.BackStack = newBackStack;

			var newEntry = new ViewModelBackStackEntry(new ViewModelRequest(request.ViewModelType, backStackParameter, new ViewPresenterOptions() { Tag = "RightFrame" }));
			newBackStack = newBackStack.Push(newEntry);
		}

		// For example, if the existing entries are [A details, B go-to, C details], the loop
		// pushes C and then B. B is a go-to entry on top, so it is popped and C becomes the top.
		// This avoids stacking one go-to screen on another.
		if (!newBackStack.IsEmpty && newBackStack.Peek().Request.ViewModelType == typeof(DeviceGoToContainerViewModel))
		{
			newBackStack = newBackStack.Pop();
		}

		parameter.BackStack = newBackStack;

		// Fire-and-forget: the caller does not await navigation or observe its failures.
		navigator.Navigate<DeviceGoToContainerViewModel, DeviceGoToContainerViewModel.Parameter>(parameter, ViewPresenterOptionsProvider.GetOptions()).RunAndForget();
	}
}
