/*
 * Fills base entity fields by delegating to DataEntityMapper and returning the same output. This
 * gives the entity mappers one entry point for their shared fields. No field is set here beyond
 * what DataEntityMapper writes.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class EntityWithIdMapper
{
    internal static EntityWithId Map(EntityWithId_DTO input, EntityWithId output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        return output;
    }

    internal static EntityWithId_DTO Map(EntityWithId input, EntityWithId_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        return output;
    }

    /// <summary>
    /// This pair does the same for DeviceAccDrawing_MDTO, which is passed to DataEntityMapper just
    /// as an EntityWithId_DTO is.
    /// </summary>
    internal static EntityWithId Map(DeviceAccDrawing_MDTO input, EntityWithId output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        return output;
    }

    internal static DeviceAccDrawing_MDTO Map(EntityWithId input, DeviceAccDrawing_MDTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        return output;
    }
}
