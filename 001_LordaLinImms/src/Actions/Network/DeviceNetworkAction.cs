/*
 * Base for device network actions; SkipTypes returns a new immutable set holding only
 * EntityUpdateType.Bulk on every read.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using EntityUpdateType = LordaLin.Imms.Client.EntityUpdateType;

namespace LordaLin.Imms.Actions.Network;

public abstract class DeviceNetworkAction : AbstractNetworkAction
{
    public static ISet<EntityUpdateType> SkipTypes => ImmutableHashSet.Create(
        EntityUpdateType.Bulk
    );
}
