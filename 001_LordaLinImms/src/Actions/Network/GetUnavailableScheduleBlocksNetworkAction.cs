/*
 * Refreshes the local unavailable schedule blocks for UserId from the service. Execute fetches the
 * blocks updated after a date offset from today, deletes the local rows, and then imports the
 * fetched response. The response sits in the result field while deletion and import run, so
 * Dispose can release it if either step throws.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions.Network;

public class GetUnavailableScheduleBlocksNetworkAction : AbstractNetworkAction, INetworkAction, IDisposable
{
    private const string TypeName = nameof(GetUnavailableScheduleBlocksNetworkAction);

    public long UserId { get; init; }

    public IProgress<ProgressUpdate>? Progress { get; init; }
    private HttpResult<MobileListResult<UnavailableScheduleBlock_DTO>>? result;

    public async Task Execute(Data.DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        Progress?.Report(new ProgressUpdate{Message = AppResources.LoadingUnavailableScheduleBlocks});

        var totalWatch = Stopwatch.StartNew();
        Logger.LogInformation("Executing {TypeName} ...", TypeName);

        // Fetch unavailable schedule blocks from two weeks ago to prevent unbounded data pull
        var twoWeeksAgo = DateTime.Today
            .AddDays(AppConstants.UnavailableBlocksSinceDaysAgo);

        var result = await client.User.UnavailableScheduleBlocks(
            UserId: UserId,
            UpdatedAfter: twoWeeksAgo,
            ReturnAllIds: true, ct: ct);

        this.result = result;
        // The delete has no user filter, so every stored block is removed before the fresh set is
        // imported.
        await RemoveLocalDataAsync(dc, ct);
        await this.ImportDataAsync(dc, this.result, ct);
        this.result = null;
        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    private static Task RemoveLocalDataAsync(Data.DataContext dc, CancellationToken ct)
    {
        return dc.Set<Data.Entities.UnavailableScheduleBlock>().ExecuteDeleteWithBackoffAsync(ct);
    }

    protected override void Dispose(bool disposing)
    {
        // Only disposing true releases the held response; a call with disposing false returns
        // without touching it.
        if (!disposing)
            return;
        result?.Dispose();
    }
}
