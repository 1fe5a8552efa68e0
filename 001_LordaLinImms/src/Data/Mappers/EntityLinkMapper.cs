/*
 * Converts generic links between two entities, with one Map for DTO to stored form and one for the
 * reverse. Each method has six type parameters, three for the stored side and three for the DTO
 * side. The constraints tie each endpoint and the link type to its base class. After
 * EntityWithIdMapper fills the shared base fields, the mapper converts the From and To endpoints
 * and the link type into the target generic types. Uuid is copied unchanged.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityLinkMapper
{
    /// <summary>
    /// All six type arguments appear in the input and output parameter types, so the compiler can
    /// infer them from the two link objects passed in.
    /// </summary>
    internal static EntityLink<TFromEntity, TToEntity, TEntityLinkType> Map<TFromEntity, TToEntity, TEntityLinkType, TFromDto, TToDto, TDtoLinkType>(EntityLink_DTO<TFromDto, TToDto, TDtoLinkType> input, EntityLink<TFromEntity, TToEntity, TEntityLinkType> output, IMapper mapper)
        where TFromEntity : EntityWithId
        where TToEntity : EntityWithId
        where TEntityLinkType : EntityLinkType
        where TFromDto : EntityWithId_DTO
        where TToDto : EntityWithId_DTO
        where TDtoLinkType : EntityLinkType_DTO
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // The endpoints are requested as the exact TFromEntity and TToEntity types, not just
        // EntityWithId. This lets the assignments to the typed From and To properties compile.
        output.From = mapper.Map<TFromEntity>(input.From);
        output.To = mapper.Map<TToEntity>(input.To);
        output.Type = mapper.Map<TEntityLinkType>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }

    internal static EntityLink_DTO<TFromDto, TToDto, TDtoLinkType> Map<TFromEntity, TToEntity, TEntityLinkType, TFromDto, TToDto, TDtoLinkType>(EntityLink<TFromEntity, TToEntity, TEntityLinkType> input, EntityLink_DTO<TFromDto, TToDto, TDtoLinkType> output, IMapper mapper)
        where TFromEntity : EntityWithId
        where TToEntity : EntityWithId
        where TEntityLinkType : EntityLinkType
        where TFromDto : EntityWithId_DTO
        where TToDto : EntityWithId_DTO
        where TDtoLinkType : EntityLinkType_DTO
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.From = mapper.Map<TFromDto>(input.From);
        output.To = mapper.Map<TToDto>(input.To);
        output.Type = mapper.Map<TDtoLinkType>(input.Type);
        output.Uuid = input.Uuid;
        return output;
    }
}
