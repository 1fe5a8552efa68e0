/*
 * Loads one form task by FormTaskId and the scope state it sits in. Execute queries the task, then
 * resolves the case, its state machine and the form task set template, and takes the first entity
 * state whose task template links include the task's template. A missing task or case yields null.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions;

public sealed class GetCaseFormTaskModelDataAction : CaseAction, IDataAction<FormTaskDetailsModel>
{
	private const string TypeName = nameof(GetCaseFormTaskModelDataAction);

	/// <summary>
	/// Set before calling Execute; the task query matches it against SRFormTask.Id.
	/// </summary>
	public long FormTaskId { get; set; }

	private readonly ILogger logger = Logging.GetLogger<GetCaseFormTaskModelDataAction>();

	public GetCaseFormTaskModelDataAction(IFileManager fileManager) : base(fileManager)
	{
	}

	public async Task<FormTaskDetailsModel?> Execute(DataContext dc, CancellationToken ct = default)
	{
		if (dc == null) throw new ArgumentNullException(nameof(dc));

		ct.ThrowIfCancellationRequested();

		long ts = Stopwatch.GetTimestamp();
		logger.LogInformation("Executing {TypeName} ...", TypeName);

		SRFormTask? formTask = await dc.Set<SRFormTask>()
								  .GetDetails()
								  .AsNoTrackingWithIdentityResolution()
								  .FirstOrDefaultAsync(it => it.Id == FormTaskId, cancellationToken: ct);
		// Returning here skips the completion log, leaving only the start message.
		if (formTask == null)
		{
			return null;
		}
		SR? @case = await GetCaseAsync(dc, ct);
		if (@case == null)
		{
			return null;
		}
		SRStateMachine? stateMachine = await GetCaseMachineAsync(dc, @case, ct);
		SRFormTaskSetTemplate? template = await GetFormTaskSetTemplateAsync(dc, @case, stateMachine, DataEntityExtensions.ChangeTrackingType.NoTrackingWithIdentityResolution, ct);
		// A null template, or no linked entity state, gives a null state while the model is still
		// returned.
		EntityState? entityState = template
								  ?.EntityStates
								  .Where(it => it.TaskTemplates.Any(templateLink => templateLink.TaskTemplate == formTask.TaskTemplate))
								  .Select(it => it.ScopeState)
								  .FirstOrDefault();

		logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(ts));
		return new FormTaskDetailsModel()
		{
			FormTask = formTask,
			EntityState = entityState
		};
	}
}
