/*
 * Converts entity states between stored and DTO forms in both directions. After the shared base
 * fields, each Map copies the plain fields. It converts the logical-state and reason collections
 * element by element through the mapper, into observable hash sets on the stored side and arrays
 * on the DTO side. A null collection stays null in either direction.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using System.Linq;

namespace LordaLin.Imms.Data.Mappers;

static class EntityStateMapper
{
    internal static EntityState Map(EntityState_DTO input, EntityState output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // A null DTO color is stored as 0, so mapping that entity back gives a color of 0 rather
        // than null.
        output.Color = input.Color ?? 0;
        output.Description = input.Description;
        output.LastModified = input.LastModified;
        output.Logicals = input.Logicals?.Map<LogicalState>(mapper).ToObservableHashSet();
        output.Name = input.Name;
        output.Order = input.Order;
        // Reasons are converted like Logicals. RequiresReason is copied on its own, and nothing
        // here checks it against whether any reasons exist.
        output.Reasons = input.Reasons?.Map<StateReason>(mapper).ToObservableHashSet();
        output.RequiresReason = input.RequiresReason;
        return output;
    }

    internal static EntityState_DTO Map(EntityState input, EntityState_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Color = input.Color;
        output.Description = input.Description;
        output.LastModified = input.LastModified;
        output.Logicals = input.Logicals?.Map<LogicalState_DTO>(mapper).ToArray();
        output.Name = input.Name;
        output.Order = input.Order;
        output.Reasons = input.Reasons?.Map<StateReason_DTO>(mapper).ToArray();
        output.RequiresReason = input.RequiresReason;
        return output;
    }
}
