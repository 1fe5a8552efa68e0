/*
 * Loads the instance settings record together with its feedback, asset, device, FOUO,
 * rules-of-behavior and file type settings through the session memory cache, under a key made only
 * from the method name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Queries;


public static class InstanceSettingQueries {

	extension(DbContext dc) {
		
		public Task<InstanceSetting?> GetInstanceSettingAsync(CancellationToken ct = default) =>
			SessionMemoryCache.Default.GetOrCreateAsync(GetInstanceSettingCacheKey(),
				entry => {
					entry.WithProlongedExpiration();
					try {
						// Ordering by Id makes the result the row with the lowest Id when several
						// exist. The result is null when the table is empty.
						return dc.Set<InstanceSetting>()
							.Include(it => it.FeedbackSetting)
							.Include(it => it.AssetSetting)
							.Include(it => it.DeviceSetting)
							.Include(it => it.FouoSetting)
							.Include(it => it.RulesOfBehaviorSetting)
							.Include(it => it.FileTypes)
							.OrderBy(it => it.Id)
							.AsNoTracking()
							.FirstOrDefaultAsync(ct);
					}
					catch (Exception e) {
						// If building the query throws, the error is reported as ignored, and the
						// cached null gets a one-second sliding expiration so the load is retried
						// soon.
						ExceptionHandler.OnIgnoredException(e);
						entry.SetSlidingExpiration(TimeSpan.FromSeconds(1));
						return Task.FromResult<InstanceSetting?>(null);
					}
				});
	}

	static string GetInstanceSettingCacheKey() =>
		CacheKey.For(typeof(InstanceSettingQueries), nameof(GetInstanceSettingAsync));
}
