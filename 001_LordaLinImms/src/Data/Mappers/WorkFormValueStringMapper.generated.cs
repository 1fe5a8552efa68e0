/*
 * Converts WorkFormValueString to and from its DTO. Both directions hand all member copying to
 * EavStringMapper and return the same output object.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueStringMapper
    {
        internal static WorkFormValueString Map(WorkFormValueString_DTO input, WorkFormValueString output, IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueString_DTO Map(WorkFormValueString input, WorkFormValueString_DTO output, IMapper mapper)
        {
            EavStringMapper.Map(input, output, mapper);

            return output;
        }
    }
}
