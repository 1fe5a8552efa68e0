/*
 * Decides PM task read, update and reset rights from a contract id taken from a case, a work
 * ticket, the task's SR, or a caller-supplied set of device contract ids. When the task's SR
 * carries a contract, that contract alone decides. Otherwise the caller must pass the device's
 * active contract ids, because this code never reads the device itself. Missing contracts deny
 * rather than fall back to a global grant.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionPMTaskExtensions
    {
        public static bool CanReadPmTask(this User user, SR @case)
        {
            ArgumentNullException.ThrowIfNull(@case);

            // A case without a contract returns false without any lookup; only a null case throws.
            return @case.ContractId is not null && user.HasPermission(PermissionTypes.PmTask, PermissionMode.Read, @case.ContractId.Value);
        }

        public static bool CanReadPmTask(this User user, WT workTicket)
        {
            ArgumentNullException.ThrowIfNull(workTicket);

            // A work ticket without a contract is denied, the same as a case.
            return workTicket.ContractId is not null && user.HasPermission(PermissionTypes.PmTask, PermissionMode.Read, workTicket.ContractId.Value);
        }

        public static bool CanReadPmTask(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.PmTask, PermissionMode.Read, contractId);
        }

        /// <summary>
        /// When the SR has no contract, the result depends entirely on the ids passed in, and a
        /// null set returns false. A call with only the task binds to this overload because of the
        /// default value.
        /// </summary>
        public static bool CanUpdatePmTask(this User user, PMTask pmTask, ISet<long> deviceActiveContractIds = null)
        {
            ArgumentNullException.ThrowIfNull(pmTask);

            if (pmTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.PmTask, PermissionMode.Update, pmTask.Sr.ContractId!.Value);
            }

            return deviceActiveContractIds is not null && user.HasPermission(PermissionTypes.PmTask, PermissionMode.Update, deviceActiveContractIds);
        }

        /// <summary>
        /// Same rules as the set overload, for callers holding a sequence; it has no default, so a
        /// null argument still returns false.
        /// </summary>
        public static bool CanUpdatePmTask(this User user, PMTask pmTask, IEnumerable<long> deviceActiveContractIds)
        {
            ArgumentNullException.ThrowIfNull(pmTask);

            if (pmTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.PmTask, PermissionMode.Update, pmTask.Sr.ContractId!.Value);
            }

            return deviceActiveContractIds is not null && user.HasPermission(PermissionTypes.PmTask, PermissionMode.Update, deviceActiveContractIds);
        }

        public static bool CanUpdatePmTask(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.PmTask, PermissionMode.Update, contractId);
        }

        /// <summary>
        /// Same decision path as the update overload, but with the PmTaskReset permission type.
        /// </summary>
        public static bool CanResetPmTask(this User user, PMTask pmTask, ISet<long> deviceActiveContractIds = null)
        {
            ArgumentNullException.ThrowIfNull(pmTask);

            if (pmTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.PmTaskReset, PermissionMode.Update, pmTask.Sr.ContractId!.Value);
            }

            return deviceActiveContractIds is not null && user.HasPermission(PermissionTypes.PmTaskReset, PermissionMode.Update, deviceActiveContractIds);
        }

        /// <summary>
        /// Sequence form of the reset check; a null sequence is denied.
        /// </summary>
        public static bool CanResetPmTask(this User user, PMTask pmTask, IEnumerable<long> deviceActiveContractIds)
        {
            ArgumentNullException.ThrowIfNull(pmTask);

            if (pmTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.PmTaskReset, PermissionMode.Update, pmTask.Sr.ContractId!.Value);
            }

            return deviceActiveContractIds is not null && user.HasPermission(PermissionTypes.PmTaskReset, PermissionMode.Update, deviceActiveContractIds);
        }

        public static bool CanResetPmTask(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.PmTaskReset, PermissionMode.Update, contractId);
        }

        /// <summary>
        /// Global PmTask Update, independent of any contract.
        /// </summary>
        public static bool CanUpdateGlobalPmTask(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.PmTask, PermissionMode.Update);
        }
    }
}
