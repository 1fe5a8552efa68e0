/*
 * Decides, after a server-update job is rolled back, whether a device refresh is needed and which
 * task sync ids it must protect. Create returns no refresh when discarding; otherwise the plan
 * depends on the action type and on whether the job's error message starts with the task-status
 * conflict prefix. RollbackRefreshPlan carries the resulting kind and the protected id set.
 */
using System.Text.Json.Serialization;

using LordaLin.Imms.Actions.Network;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using ClientTaskStatus = LordaLin.Imms.Client.TaskStatus;

namespace LordaLin.Imms.Actions.Queue;

internal static class ResetDeviceTaskRollbackRefreshPlanner
{
	private const string TaskNotInStatusErrorMessagePrefix = "The task is not in the status";

	public static bool IsTaskStatusConflict(string? errorMessage)
	{
		// A null message gives false.
		return errorMessage?.StartsWith(TaskNotInStatusErrorMessagePrefix) == true;
	}

	public static RollbackRefreshPlan Create(ServerUpdateJob job, IServerUpdateAction action, bool discarding = false)
	{
		return discarding
			? RollbackRefreshPlan.None
			: CreateResetDeviceTaskRollbackRefreshPlan(action, job.ErrorMessage);
	}

	private static RollbackRefreshPlan CreateResetDeviceTaskRollbackRefreshPlan(IServerUpdateAction action, string? rollbackErrorMessage)
	{
		if (action is not ResetDeviceTaskServerAction resetAction)
		{
			// Among other actions, only PM and case-form task resets with a status-conflict
			// message get a refresh, and they protect no tasks.
			if (IsTaskStatusConflict(rollbackErrorMessage)
					&& (action is ResetPmTaskServerAction or ResetCaseFormTaskServerAction))
			{
				return RollbackRefreshPlan.Refresh(ResetDeviceTaskRollbackRefreshKind.ClearDataTaskStatusConflict, []);
			}

			return RollbackRefreshPlan.None;
		}

		long taskSyncId = resetAction.Snapshot.Action.Entity.Id;
		// Preserving task data takes precedence over the conflict check. For example, a reset of
		// task 17 that preserves its data yields PreserveData protecting {17}, even when the
		// message is a status conflict.
		if (resetAction.Snapshot.Action.PreserveTaskData)
		{
			return RollbackRefreshPlan.Refresh(ResetDeviceTaskRollbackRefreshKind.PreserveData, [taskSyncId]);
		}
		if (IsTaskStatusConflict(rollbackErrorMessage))
		{
			return RollbackRefreshPlan.Refresh(ResetDeviceTaskRollbackRefreshKind.ClearDataTaskStatusConflict, []);
		}

		return RollbackRefreshPlan.None;
	}
}

internal sealed record RollbackRefreshPlan
{
	/// <summary>
	/// One shared instance with an empty protected set.
	/// </summary>
	public static RollbackRefreshPlan None { get; } = new() { Kind = ResetDeviceTaskRollbackRefreshKind.None };

	public ResetDeviceTaskRollbackRefreshKind Kind { get; init; }

	public HashSet<long> ProtectedTaskSyncIds { get; init; } = [];

	public static RollbackRefreshPlan Refresh(ResetDeviceTaskRollbackRefreshKind kind, IEnumerable<long> protectedTaskSyncIds)
	{
		// The ids are copied into a new set, so duplicates collapse and later changes to the
		// caller's sequence do not affect the plan.
		return new RollbackRefreshPlan { Kind = kind, ProtectedTaskSyncIds = protectedTaskSyncIds.ToHashSet() };
	}
}
