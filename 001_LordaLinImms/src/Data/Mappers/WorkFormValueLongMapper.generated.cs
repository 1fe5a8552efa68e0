/*
 * Converts WorkFormValueLong to and from its DTO. Both directions delegate entirely to
 * EavLongMapper and return the supplied output instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueLongMapper
    {
        internal static WorkFormValueLong Map(WorkFormValueLong_DTO input, WorkFormValueLong output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueLong_DTO Map(WorkFormValueLong input, WorkFormValueLong_DTO output, IMapper mapper)
        {
            EavLongMapper.Map(input, output, mapper);

            return output;
        }
    }
}
