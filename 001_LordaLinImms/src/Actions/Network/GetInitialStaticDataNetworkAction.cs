/*
 * Supplies the static-data base action with three metadata entity names: contracts, organizations
 * and users. Before that import runs, it deletes every stored UserPermission row.
 */
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using AppResources = LordaLin.Imms.AppResources;

namespace LordaLin.Imms.Actions.Network;

public sealed class GetInitialStaticDataNetworkAction : AbstractStaticDataNetworkAction
{
    private const string TypeName = nameof(GetInitialStaticDataNetworkAction);

    /// <summary>
    /// These names select which metadata entities the base static-data action handles.
    /// </summary>
    protected override ImmutableArray<string> Entities()
        => [
            MetadataEntities.Contract,
            MetadataEntities.Organization,
            MetadataEntities.User,
        ];

    protected override async Task RunBeforeImport(DataContext dc, CancellationToken ct)
    {
        // The rows are deleted first and the message is logged afterwards, so it appears only
        // after the removal succeeds.
        await dc.Set<UserPermission>().ExecuteDeleteWithBackoffAsync(ct);
        Logger.LogInformation("Executing {TypeName} RunBeforeImport removing UserPermissions objects...", TypeName);
    }
}
