/*
 * Copies attribute groups in both directions. EntityWithIdMapper fills its members, then
 * LastModified, Name, OrderNum and Uuid are assigned directly, with no related objects to map.
 * Both overloads copy the same four members, so a new member has to be added to each for it to
 * round-trip.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AttributeGroupMapper
    {
        internal static Entities.AttributeGroup Map(AttributeGroup_DTO input, Entities.AttributeGroup output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.OrderNum = input.OrderNum;
            output.Uuid = input.Uuid;
            return output;
        }

        internal static AttributeGroup_DTO Map(Entities.AttributeGroup input, AttributeGroup_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.LastModified = input.LastModified;
            output.Name = input.Name;
            output.OrderNum = input.OrderNum;
            output.Uuid = input.Uuid;
            return output;
        }
    }
}
