using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Imports static data that depends on contract-scoped Service Request category mappings.
/// </summary>
/// <remarks>
/// Some entity types can come back empty after contract category access changes. Clear or replace those
/// static entities in that case so removed device-type mappings do not remain visible after logout or restricted sync.
/// </remarks>
public sealed class GetContractDataForCaseCreationStaticDataNetworkAction : AbstractStaticDataNetworkAction
{
    /// <summary>
    /// Define the entity type names participating in this import.
    /// </summary>
    /// <returns>Entity type names consumed by this static-data import.</returns>
    protected override ImmutableArray<string> Entities()
    {
        // The set of entity types whose rows this action downloads and imports; adding a type here
        // includes it in the static-data import.
        return
        [
            MetadataEntities.Priority,
            MetadataEntities.SRCategoryDeviceType,
            MetadataEntities.SRCategoryAttribute,
            MetadataEntities.SRFormTaskTemplate,
            MetadataEntities.SRFormTaskSetTemplate,
            MetadataEntities.WTFormTaskTemplate,
            MetadataEntities.WTFormTaskSetTemplate
        ];
    }

    /// <summary>
    /// Process fetched data, first removing stale rows when every requested contract-scoped static entity type was empty.
    /// </summary>
    /// <param name="dc">Imms database context.</param>
    /// <param name="entities">Downloaded contract-scoped static entities grouped by entity type.</param>
    /// <param name="ct">Cancellation token passed to database/import work.</param>
    /// <returns>A task that completes after empty-response cleanup/import work has finished.</returns>
    protected override async Task ProcessEntities(
        DataContext dc,
        IDictionary<string, IList<IModelId>> entities,
        CancellationToken ct = default)
    {
        // This is true only when every entity type came back empty, including when the dictionary
        // has no entries. A single populated type skips this branch and leaves cleanup to
        // RunBeforeImport.
        if (!entities.SelectMany(it => it.Value).Any())
        {
            // Stale mappings are removed before the base import runs, because with nothing to
            // import a before-import step would leave the old rows in place.
            await ProcessEmptyEntities(dc, ct);
        }

        // The base import still runs after the empty cleanup so its own handling of the response
        // is not bypassed.
        await base.ProcessEntities(dc, entities, ct);
    }

    /// <summary>
    /// Remove stale contract-scoped case-creation static data when the latest response is empty.
    /// </summary>
    /// <param name="dc">Imms database context.</param>
    /// <param name="ct">Cancellation token passed to database work.</param>
    /// <returns>A task that completes after stale rows are removed locally.</returns>
    protected override Task ProcessEmptyEntities(DataContext dc, CancellationToken ct = default) =>
        RemoveStaleCaseCreationStaticDataAsync(dc, ct);

    /// <summary>
    /// Clear stale contract-scoped case-creation static data before a populated import.
    /// </summary>
    /// <param name="dc">Imms database context.</param>
    /// <param name="ct">Cancellation token passed to database work.</param>
    /// <returns>A task that completes after stale rows are removed locally.</returns>
    protected override Task RunBeforeImport(DataContext dc, CancellationToken ct) =>
        RemoveStaleCaseCreationStaticDataAsync(dc, ct);

    /// <summary>
    /// Both the empty and the populated path clear only the category device-type mappings; the
    /// other listed entity types are left to the base import.
    /// </summary>
    private static Task RemoveStaleCaseCreationStaticDataAsync(DataContext dc, CancellationToken ct) =>
        dc.RemoveSrCategoryDeviceTypesAsync(ct);
}
