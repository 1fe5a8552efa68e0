/*
 * Downloads every labor category in FetchData and imports them into the local database in
 * ProcessData, which relies on the result that FetchData stored on the same instance.
 */
using System.Diagnostics;
using JetBrains.Annotations;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Import;

namespace LordaLin.Imms.Actions.Network;

[PublicAPI]
public sealed class UpdateLaborCategoriesNetworkAction : AbstractTwoStepNetworkAction
{
    private HttpResult<MobileListResult<LaborCategory_DTO>>? laborCategories;

    public override async Task FetchData(ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(client);

        ct.ThrowIfCancellationRequested();

        laborCategories = await client.LaborCategory.AllEntities(ct);
    }

    public override async Task ProcessData(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        ct.ThrowIfCancellationRequested();

        var stepWatch = Stopwatch.StartNew();

        // A null field means FetchData stored no result; this is logged as an error, unlike an
        // empty list.
        if (laborCategories == null)
        {
            Logger.LogError("Labor Categories was null. Elapsed: {Elapsed}", stepWatch.Elapsed);
            return;
        }

        if (laborCategories.Content?.Data == null || laborCategories.Content.Data.Any() == false)
        {
            Logger.LogInformation("No labor categories downloaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
            return;
        }

        var import = DataImport
            .NewDataModelImport(dc)
            .AddRange(laborCategories.Content.Data, ct)
            .Build(ct);

        // Dropping the field releases the downloaded list once the import is built.
        laborCategories = null;

        Logger.LogInformation("Import created. Elapsed: {Elapsed}", stepWatch.Elapsed);

        await import.RunImport(dc, ct);
    }

    protected override void Dispose(bool disposing)
    {
        // The HTTP result is released only on explicit disposal, and is skipped if the field is
        // already null.
        if (disposing)
        {
            laborCategories?.Dispose();
        }
    }
}
