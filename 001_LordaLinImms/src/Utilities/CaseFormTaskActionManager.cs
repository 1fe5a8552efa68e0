/*
 * Opens a case form task by id, choosing between filling it in and viewing its details. ShowTask
 * runs DoShowTaskAsync inside dataActionExecutor.Run, which supplies the DataContext that the task
 * lookup and the form display share. Incomplete tasks open an editable form, and a Completed
 * result triggers a case transition. Any other task opens the details view, given the caller's
 * back stack and button location. A task id with no row, or a row without a case id, does nothing.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

public sealed class CaseFormTaskActionManager : ICaseFormTaskActionManager
{
	private readonly IDataActionExecutor dataActionExecutor;
	private readonly IViewModelNavigator navigator;
	private readonly ICaseActionManager caseActionManager;
	private readonly IFormManager formManager;

	public CaseFormTaskActionManager(IDataActionExecutor dataActionExecutor,
									 IViewModelNavigator navigator,
									 ICaseActionManager caseActionManager,
									 IFormManager formManager)
	{
		this.dataActionExecutor = dataActionExecutor ??
			throw new ArgumentNullException(nameof(dataActionExecutor));
		this.navigator = navigator ??
			throw new ArgumentNullException(nameof(navigator));
		this.caseActionManager = caseActionManager ??
			throw new ArgumentNullException(nameof(caseActionManager));
		this.formManager = formManager ??
			throw new ArgumentNullException(nameof(formManager));
	}

	public Task ShowTask(long taskId,
						 IImmutableStack<ViewModelBackStackEntry>? backStack = null,
						 Point formButtonLocation = default,
						 CancellationToken ct = default)
	{
		// The lambda's ct is the token the executor hands in, which shadows the outer ct passed to
		// Run.
		return dataActionExecutor.Run(async (dc, ct) =>
		{
			await DoShowTaskAsync(dc, taskId, backStack, formButtonLocation, ct);
		}, ct);
	}

	private async Task DoShowTaskAsync(DataContext dc,
									   long taskId,
									   IImmutableStack<ViewModelBackStackEntry>? backStack = null,
									   Point formButtonLocation = default,
									   CancellationToken ct = default)
	{
		// Only Status and SrId are projected, not the whole entity; FirstOrDefaultAsync yields
		// null when no task has taskId.
		var row = await dc.Set<SRFormTask>()
			.Where(it => it.Id == taskId)
			.Select(it => new
			{
				it.Status,
				it.SrId
			})
			.FirstOrDefaultAsync(ct);

		// Matches only a non-null row whose SrId is non-null, binding it to caseId; every other
		// case ends the method silently.
		if (row is { SrId: { } caseId })
		{
			if (row.Status.IsIncomplete())
			{
				var status = await formManager.ShowCaseFormTaskForm(dc,
																	taskId,
																	FormDisplayType.Editable,
																	ct: ct);

				// Any other status returned by the form leaves the case without a new transition.
				if (status == TaskStatus.Completed)
				{
					await caseActionManager.CreateTransitionAfterFormTaskCompletion(caseId,
																					taskId,
																					ct);
				}
			}
			else
			{
				var parameter = new BaseFormTaskDetailsViewModel.Parameter
				{
					EntityId = caseId,
					FormTaskId = taskId,
					FormButtonLocation = formButtonLocation,
					BackStack = backStack
				};

				// The view's accessibility identifier is derived from taskId, so each task's
				// details view gets its own identifier.
				await navigator.Navigate<CaseFormTaskDetailsViewModel,
										 BaseFormTaskDetailsViewModel.Parameter>(parameter,
																				 ViewPresenterOptionsProvider.GetOptions(accessibilityIdentifier: taskId.GetTaskAccessibilityIdentifier()),
																				 ct);
			}
		}
	}
}
