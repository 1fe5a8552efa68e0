/*
 * Loads static data for production cells, lines, cell device types and cell task template types.
 * Before the import runs, both production-cell link tables are emptied, so only the imported rows
 * remain.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetProductionCellStaticDataNetworkAction : AbstractStaticDataNetworkAction
{
    protected override ImmutableArray<string> Entities() => [MetadataEntities.ProductionCell, MetadataEntities.ProductionLine, MetadataEntities.ProductionCellDeviceType, MetadataEntities.ProductionCellTaskTemplateType];

    protected override async Task RunBeforeImport(DataContext dc, CancellationToken ct)
    {
        await dc.Set<ProductionCellDeviceType>().ExecuteDeleteWithBackoffAsync(ct);
        await dc.Set<ProductionCellTaskTemplateType>().ExecuteDeleteWithBackoffAsync(ct);
    }
}
