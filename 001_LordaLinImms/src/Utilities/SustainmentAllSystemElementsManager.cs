using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public sealed class SustainmentAllSystemElementsManager(
    IDataActionExecutor dataActionExecutor,
    IHasUserSession hasUserSession) : ISustainmentAllSystemElementsManager
{
    private readonly Microsoft.Extensions.Logging.ILogger logger = Logging.GetLogger<SustainmentAllSystemElementsManager>();
    
    /// <summary>
    /// A null dependency fails at construction rather than on first use.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor = dataActionExecutor 
        ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    
    private readonly IHasUserSession hasUserSession = hasUserSession
        ?? throw new ArgumentNullException(nameof(hasUserSession));

    /// <summary>
    /// True: the logged in user has sustainment all system elements permission and
    /// User Settings > Sustainment > Get Device Details From API = ON;
    /// false    : otherwise
    /// </summary>
    public bool UserHasSustainmentAllSystemElementsPermission { get; private set; }

    /// <summary>
    /// On devices where the user needs to download all system elements for offline use
    /// setting is done for all system elements taking into account:
    /// 
    /// 1. the logged in user permission
    /// 2. the user settings option
    /// 3. data loader type
    /// 
    /// as this information is available only after the user logs in.
    /// 
    /// Has to be run independently of the data loader as it has to perform two distinct checks,
    /// one reacting only  to the changes made to the logged in permission or the setting in user settings being
    /// switched off
    /// and second one, isolated to the Sustainment data loader-s to delete all the system elements, in case it
    /// skipped deletion of all the devices due to the user having
    /// sustainment all system elements permission
    /// </summary>
    /// <param name="ct">The cancellation token to cancel the operation.</param>
    /// <returns>An awaitable Task that completes when the setup task is completed.</returns>
    public Task Initialize(CancellationToken ct = default)
    {
        logger.LogInformation("{Type}: initializing ...", GetType().Name);
        
        return dataActionExecutor.Run(async (dc, ct2) =>
        {
            // get permissions and data loader type

            if (await UserQueries.GetUserAsync(dc, hasUserSession, ct2) is not {} user)
            {
                // With no user, the property keeps its earlier value (false on a new instance) and
                // nothing is deleted.
                return;
            }

            // Both conditions must hold. If either the permission or the "download all devices"
            // setting is off, the value is false.
            UserHasSustainmentAllSystemElementsPermission = user
                                                                .MobileSustainmentHasAllSystemElements()
                                                            && hasUserSession.GetShouldDownloadAllDevicesEnabled();
            
            //delete all devices if sustainment with the check boxes activated
            if (hasUserSession.UserSession.DataLoaderType == DataLoaderType.ByAssignment && hasUserSession.GetShouldDeleteAllDevicesEnabled())
            {
                // The stored removal list is emptied together with the devices, because every
                // device it could point at is being removed as well.
                await dc.Set<SustainmentDeviceIdsToDelete>().ExecuteDeleteWithBackoffAsync(ct2);
                // This removes every device row, not only those assigned to the user.
                await dc.Set<Device>().ExecuteDeleteWithBackoffAsync(ct2);
                logger.LogInformation("{Type}: deleting all devices from the application as user has enabled setting", GetType().Name);
                // The setting is switched off after the wipe so that later initializations do not
                // remove all devices again.
                hasUserSession.SetShouldDeleteAllDevicesEnabled(false);
            }
            
            logger.LogInformation(
                "{Type}: user {Permission} sustainment all system elements permission or has switched off in the application settings",
                GetType().Name,
                UserHasSustainmentAllSystemElementsPermission ? "has" : "does not have");

            // The stored IDs are kept only while the permission and the setting are both on. The
            // existence check skips the delete when the list is already empty.
            if (!UserHasSustainmentAllSystemElementsPermission && await HasStoredDeleteIdsAsync(dc, ct2))
            {
                // if the user doesn't have permission or has disabled the option, remove all stored entries
                // that were recorded from the previous job responses.
                await ClearAsync(dc, ct2);
            }

        }, ct);
    }

    /// <summary>
    /// Returns true if there are already some IDs stored in device to delete list
    /// </summary>
    private static Task<bool> HasStoredDeleteIdsAsync(DbContext dc, CancellationToken ct) =>
        dc.Set<SustainmentDeviceIdsToDelete>().AnyAsync(ct);

    /// <summary>
    /// Clears all stored to delete IDs from the database.
    /// </summary>
    private async Task ClearAsync(DbContext dc, CancellationToken ct = default)
    {
        logger.LogInformation("{Type}: removing all stored to delete IDs", GetType().Name);
        
        // remove all existing IDs from the list
        await dc.Set<SustainmentDeviceIdsToDelete>().ExecuteDeleteWithBackoffAsync(ct);
    }
    
    /// <summary>
    /// An empty allDeviceSyncIds gives an empty removal set, which deletes every stored ID. Local
    /// devices with a null SyncId are never kept or matched.
    /// </summary>
    public Task UpdateAsync(ISet<long> allDeviceSyncIds, CancellationToken ct = default)
    {
        return dataActionExecutor.Run(async (dc, ct2) =>
        {
            // Stored IDs are left out of the keep set below, so they stay removal candidates even
            // while the matching device is still local. Example: allDeviceSyncIds {1,2,3,4}, local
            // device sync IDs {2,3,5}, stored {3}. The keep set is {2,5}, the removal set is
            // {1,3,4}, no stored row is deleted, and 1 and 4 are added.
            var currentlyStoredDeviceSyncIdsToDeleteList = await dc.Set<SustainmentDeviceIdsToDelete>()
                .Select(it => it.DeviceToDeleteSyncId)
                .ToListAsync(ct2);
            
            logger.LogInformation("{Type}: Currently stored device sync ids count: {Count}", GetType().Name, currentlyStoredDeviceSyncIdsToDeleteList.Count);
            
            // get the list of all id's to keep
            var deviceSyncIds = await dc
                .Set<Device>()
                .Where(it => it.SyncId != null && (!currentlyStoredDeviceSyncIdsToDeleteList.Any()
                                                   || !currentlyStoredDeviceSyncIdsToDeleteList.Contains(it.SyncId!.Value)))
                .Select(it => it.SyncId!.Value)
                .ToHashSetAsync(ct2);

            // get the items to delete from the database - based on these ids
            var deviceSyncIdsToDelete = allDeviceSyncIds.Except(deviceSyncIds).ToHashSet();
            
            logger.LogInformation("{TypeName}: {Count} device sync ids to be added to SustainmentDeviceIdsToDelete entity", GetType().Name,  deviceSyncIdsToDelete.Count);

            // remove all stored ids that are not contained in the list of new ids
            await dc.Set<SustainmentDeviceIdsToDelete>()
                .Where(it => !deviceSyncIdsToDelete.Contains(it.DeviceToDeleteSyncId))
                .ExecuteDeleteWithBackoffAsync(ct2);
            
            // add the ids that are in the list, but not already stored in the database
            foreach (var idToStore in deviceSyncIdsToDelete.Except(currentlyStoredDeviceSyncIdsToDeleteList))
            {
                // The Except call filters out IDs that are already stored, so no duplicate rows
                // are added.
                dc.Add(new SustainmentDeviceIdsToDelete
                {
                    DeviceToDeleteSyncId = idToStore
                });
            }
            
            // The bulk delete above has already run on the database directly, outside the change
            // tracker. This save only inserts the new rows, so the two steps are not committed
            // together.
            await dc.SaveChangesAsync(ct2);

        }, ct);
    }

}
