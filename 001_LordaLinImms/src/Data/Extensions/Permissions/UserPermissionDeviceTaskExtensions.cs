/*
 * Decides whether a user may create, read, update, reset or abandon device tasks by layering up to
 * three checks: the task template's own permission entity, the contract of the SR behind the task
 * when it has one, and otherwise the device's active contracts or a global grant. The public
 * checks call the private helpers at the bottom. The logging method repeats the same sub-checks so
 * that each failing condition gets its own warning. Update and reset apply the template gate
 * before any contract check, while abandon skips it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Data.Extensions.Permissions
{
    public static class UserPermissionDeviceTaskExtensions
    {
        public static bool CanCreateDeviceTask(this User user)
        {
            return user.HasPermission(PermissionTypes.SeTask, PermissionMode.Create);
        }

        public static bool CanCreateDeviceTask(this User user, ISet<long> contractIds)
        {
            return user.HasPermission(PermissionTypes.SeTask, PermissionMode.Create, contractIds);
        }

        /// <summary>
        /// The device goes through HasDeviceTaskPermission, so a null device returns false instead
        /// of throwing.
        /// </summary>
        public static bool CanCreateDeviceTask(this User user, Device device)
        {
            return user.HasDeviceTaskPermission(PermissionTypes.SeTask, PermissionMode.Create, device);
        }

        public static bool CanCreateDeviceTask(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.SeTask, PermissionMode.Create, contractId);
        }

        public static bool CanReadDeviceTask(this User user, long contractId)
        {
            return user.HasPermission(PermissionTypes.SeTask, PermissionMode.Read, contractId);
        }

        /// <summary>
        /// Only the task must be non-null; a task whose Device is null is denied by
        /// HasDeviceTaskPermission rather than throwing.
        /// </summary>
        public static bool CanReadDeviceTask(this User user, DeviceTask deviceTask)
        {
            ArgumentNullException.ThrowIfNull(deviceTask);

            return user.HasDeviceTaskPermission(PermissionTypes.SeTask, PermissionMode.Read, deviceTask.Device);
        }

        /// <summary>
        /// The template gate runs first, so missing Update on the template's entity denies even a
        /// user with full contract rights. After that, an SR carrying a contract decides the result
        /// alone and the device's contracts are ignored; only tasks with no SR, or an SR without a
        /// contract, fall through to the device check.
        /// </summary>
        public static bool CanUpdateDeviceTask(this User user, DeviceTask deviceTask)
        {
            ArgumentNullException.ThrowIfNull(deviceTask);

            if (!user.HasTaskTemplateUpdatePermission(deviceTask))
            {
                return false;
            }

            // The property pattern matches only when Sr is non-null and ContractId has a value, so
            // an SR with a null contract is treated like no SR.
            if (deviceTask.Sr is { ContractId: not null })
            {
                return user.CanUpdateSrBackedDeviceTask(deviceTask.Sr);
            }

            return user.HasDeviceTaskPermission(PermissionTypes.SeTask, PermissionMode.Update, deviceTask.Device);
        }

        /// <summary>
        /// Follows the update rules, but the SR contract must grant SeTaskReset Update instead of
        /// SeTask Update. The case-update check is still required.
        /// </summary>
        public static bool CanResetDeviceTask(this User user, DeviceTask deviceTask)
        {
            ArgumentNullException.ThrowIfNull(deviceTask);

            if (!user.HasTaskTemplateUpdatePermission(deviceTask))
            {
                return false;
            }

            if (deviceTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.SeTaskReset, PermissionMode.Update, deviceTask.Sr.ContractId!.Value) &&
                    user.CanUpdateSrBackedCase(deviceTask.Sr);
            }

            return user.HasDeviceTaskPermission(PermissionTypes.SeTaskReset, PermissionMode.Update, deviceTask.Device);
        }

        /// <summary>
        /// Abandon has no template gate and no case-update check; only SeTaskAbandon Update on the
        /// SR contract or on the device is needed.
        /// </summary>
        public static bool CanAbandonDeviceTask(this User user, DeviceTask deviceTask)
        {
            ArgumentNullException.ThrowIfNull(deviceTask);

            if (deviceTask.Sr is { ContractId: not null })
            {
                return user.HasPermission(PermissionTypes.SeTaskAbandon, PermissionMode.Update, deviceTask.Sr.ContractId!.Value);
            }

            return user.HasDeviceTaskPermission(PermissionTypes.SeTaskAbandon, PermissionMode.Update, deviceTask.Device);
        }

        public static bool CanUpdateGlobalDeviceTask(this User user)
        {
            return user.HasGlobalPermission(PermissionTypes.SeTask, PermissionMode.Update);
        }

        /// <summary>
        /// Logs nothing when CanUpdateDeviceTask allows the update. Otherwise it writes a general
        /// warning and then one warning per failed sub-check, so a single denial can produce
        /// several warnings.
        /// </summary>
        public static void LogCanUpdateDeviceTaskPermissionDenial(this User user, DeviceTask deviceTask, ILogger logger)
        {
            if (user.CanUpdateDeviceTask(deviceTask))
            {
                return;
            }

            logger.LogWarning("DeviceTask - User lacks update permission for TaskId {TaskId}", deviceTask.Id);

            if (!user.HasTaskTemplateUpdatePermission(deviceTask))
            {
                // Reached only when TaskTemplate.Permission is non-null, because the helper
                // returns true when the template or its Permission is null.
                logger.LogWarning(
                    "DeviceTask - User lacks task template permission: TaskTemplate.Permission.Entity {PermissionEntity} requires Update permission",
                    deviceTask.TaskTemplate.Permission.Entity);
            }

            if (deviceTask.Sr is { ContractId: not null })
            {
                if (!user.HasPermission(PermissionTypes.SeTask, PermissionMode.Update, deviceTask.Sr.ContractId!.Value))
                {
                    logger.LogWarning(
                        "DeviceTask - User lacks SR contract permission: SR ContractId {ContractId} requires PermissionTypes.SeTask Update permission",
                        deviceTask.Sr.ContractId!.Value);
                }

                if (!user.CanUpdateSrBackedCase(deviceTask.Sr))
                {
                    logger.LogWarning(
                        "DeviceTask - User lacks case update permission: SR ContractId {ContractId} requires PermissionTypes.Case Update or qualifying PermissionTypes.CaseOwner Update permission",
                        deviceTask.Sr.ContractId!.Value);
                }
            }
            else if (deviceTask.Device is not null)
            {
                // The device branch reports only a missing SeTask Update on the device's active
                // contracts, joined with commas, for example "4, 9".
                var activeContractIds = deviceTask.Device.GetActiveContractIds();

                if (!user.HasPermission(PermissionTypes.SeTask, PermissionMode.Update, activeContractIds))
                {
                    logger.LogWarning(
                        "DeviceTask - User lacks device contract permission: Device active contracts {ContractIds} require PermissionTypes.SeTask Update permission",
                        string.Join(", ", activeContractIds));
                }
            }
        }

        /// <summary>
        /// A null ContractId becomes -1 and returns false before any permission lookup; otherwise
        /// both SeTask Update on the contract and the case-update check must pass.
        /// </summary>
        private static bool CanUpdateSrBackedDeviceTask(this User user, SR sr)
        {
            var contractId = sr.ContractId ?? -1;

            return contractId != -1 &&
                user.HasPermission(PermissionTypes.SeTask, PermissionMode.Update, contractId) &&
                user.CanUpdateSrBackedCase(sr);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is Case Update on the contract, or else
        /// (creator or assignee) together with CaseOwner Update. For example, an assignee holding
        /// only CaseOwner Update passes, while a creator without CaseOwner Update fails. A null
        /// Assigned list counts as not assigned.
        /// </summary>
        private static bool CanUpdateSrBackedCase(this User user, SR sr)
        {
            var contractId = sr.ContractId ?? -1;
            if (contractId == -1)
            {
                return false;
            }

            return user.HasPermission(PermissionTypes.Case, PermissionMode.Update, contractId) ||
                (sr.CreatedById == user.Id ||
                    (sr.Assigned?.Any(it => it.UserId == user.Id) ?? false)) &&
                user.HasPermission(PermissionTypes.CaseOwner, PermissionMode.Update, contractId);
        }

        /// <summary>
        /// A task with no template, or a template with no Permission, is not gated (true).
        /// Otherwise the template's entity needs Update through the contract-free HasPermission
        /// overload.
        /// </summary>
        private static bool HasTaskTemplateUpdatePermission(this User user, DeviceTask deviceTask)
        {
            return deviceTask.TaskTemplate?.Permission is null ||
                user.HasPermission(deviceTask.TaskTemplate.Permission.Entity, PermissionMode.Update);
        }

        /// <summary>
        /// The order is as follows: a null device is denied; null Contracts falls back to the
        /// global grant; a non-empty set of active contract ids is checked contract-scoped; an
        /// empty set falls back to the global grant again.
        /// </summary>
        private static bool HasDeviceTaskPermission(this User user, string entity, PermissionMode mode, Device device)
        {
            if (device is null)
            {
                return false;
            }

            if (device.Contracts is null)
            {
                return user.HasGlobalPermission(entity, mode);
            }

            var activeContractIds = device.GetActiveContractIds();

            return activeContractIds.Count != 0
                ? user.HasPermission(entity, mode, activeContractIds)
                : user.HasGlobalPermission(entity, mode);
        }
    }
}
