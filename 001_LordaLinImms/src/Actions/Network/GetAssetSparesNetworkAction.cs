/*
 * Downloads asset spare records for a set of contract IDs and imports them into the local database
 * in two separate calls. FetchData keeps the HTTP result in a field, and ProcessData must run
 * after it to build and run an import from that result. For contract loading types, asset
 * relations for the downloaded records are removed before they are added. Dispose releases the
 * held result.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Imports asset spare relationships returned by the asset spare endpoint.
/// </summary>
/// <param name="configuration">Contract-scoped sync setup data.</param>
/// <remarks>For contract loading types, existing asset relations are removed before the spare data is imported.</remarks>
public class GetAssetSparesNetworkAction(DataLoadConfiguration configuration) : AbstractTwoStepNetworkAction
{
    private const string TypeName = nameof(GetAssetSparesNetworkAction);
    /// <summary>
    /// Null until FetchData completes. ProcessData reads it and Dispose releases it.
    /// </summary>
    private HttpResult<MobileListResult<Asset_MDTO>>? spares;

    /// <summary>
    /// Gets or initializes contract IDs used to load asset spare relationships.
    /// </summary>
    public required ISet<long> ContractIds { get; init; }

    /// <inheritdoc />
    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);

        ct.ThrowIfCancellationRequested();
        spares = await client.Asset.EntitySpares(ContractIds, ct: ct);
    }

    /// <inheritdoc />
    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (spares is null)
        {
            // Reached when ProcessData is called before FetchData has stored a result.
            throw new InvalidOperationException(nameof(spares));
        }
        ct.ThrowIfCancellationRequested();

        var spareData = spares.Content?.Data;
        // True when the response has no content or data, or the list is empty. In that case
        // nothing is removed or imported.
        if (spareData is not { Count: not 0 })
        {
            Logger.LogInformation("{TypeName} returned no asset spares to import", TypeName);
            return;
        }

        var totalWatch = Stopwatch.StartNew();
        // Measures only building the import. totalWatch also covers running it.
        var importWatch = Stopwatch.StartNew();
        // The removal is registered as a pre-import step, so it runs as part of RunImport rather
        // than while the import is being built.
        var dataImport = configuration.DataLoaderType.IsContractLoadingType()
            ? DataImport.NewDataModelImport(dc)
                .RunBeforeImport(async (_, _) => await dc.RemoveAssetRelationsAsync(spareData, ct))
                .AddRange(spareData, ct)
                .Build(ct)
            : DataImport.NewDataModelImport(dc)
                .AddRange(spareData, ct)
                .Build(ct);
        Logger.LogInformation("Import created. Elapsed: {Elapsed}", importWatch.Elapsed);

        await dataImport.RunImport(dc, ct);
        Logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatch.Elapsed);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            spares?.Dispose();
        }
    }
}
