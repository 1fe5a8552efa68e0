/*
 * Resets cached border-color entries for devices that no longer exist in the database. It loads
 * every device id from the context, asks the cache manager which ids it holds, and resets each
 * cached id missing from the database set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions
{
	public class UpdateDeviceBorderColorCacheAction : BaseAction, IDataAction
	{
		private readonly IDeviceBorderColorCacheManager deviceBorderColorCacheManager;
		private readonly ILogger logger;

		public UpdateDeviceBorderColorCacheAction(IDeviceBorderColorCacheManager deviceBorderColorCacheManager)
		{
			this.deviceBorderColorCacheManager = deviceBorderColorCacheManager ?? throw new ArgumentNullException(nameof(deviceBorderColorCacheManager));
			logger = Diagnostics.Logging.GetLogger<UpdateDeviceBorderColorCacheAction>();
		}

		public async Task Execute(DataContext dc, CancellationToken ct = default)
		{
			// A HashSet keeps each membership test in the loop constant time.
			var allCacheDeviceIds = await dc.Devices.Select(it => it.Id).ToHashSetAsync(ct);
			var cacheDeviceIds = await deviceBorderColorCacheManager.GetPopulatedDeviceIdsAsync(ct);
			// Stale entries are reset in ascending id order.
			foreach (var oldDeviceId in cacheDeviceIds.Order())
			{
				if (!allCacheDeviceIds.Contains(oldDeviceId))
					deviceBorderColorCacheManager.ResetDeviceCache(oldDeviceId);
			}
		}
	}
}
