/*
 * Splits a network action into a download step and a local processing step. Execute runs them
 * strictly in order, FetchData then ProcessData, with the same token, and logs the total time.
 */
using System.Diagnostics;

namespace LordaLin.Imms.Actions.Network;

public abstract class AbstractTwoStepNetworkAction : AbstractNetworkAction, ITwoStepNetworkAction
{
    public abstract Task FetchData(ImmsClient client, CancellationToken ct = default);

    public abstract Task ProcessData(DataContext dc, CancellationToken ct = default);

    public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);

        var typeName = GetType().Name;
        var totalWatch = Stopwatch.StartNew();

        Logger.LogInformation("Executing {TypeName} ...", typeName);

        await FetchData(client, ct);
        await ProcessData(dc, ct);

        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", typeName, totalWatch.Elapsed);
    }
}
