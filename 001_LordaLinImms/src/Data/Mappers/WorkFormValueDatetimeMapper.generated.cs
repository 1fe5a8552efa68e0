/*
 * Converts WorkFormValueDatetime to and from its DTO. Both directions hand all member copying to
 * EavDatetimeMapper and return the same output instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueDatetimeMapper
    {
        internal static WorkFormValueDatetime Map(WorkFormValueDatetime_DTO input, WorkFormValueDatetime output, IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueDatetime_DTO Map(WorkFormValueDatetime input, WorkFormValueDatetime_DTO output, IMapper mapper)
        {
            EavDatetimeMapper.Map(input, output, mapper);

            return output;
        }
    }
}
