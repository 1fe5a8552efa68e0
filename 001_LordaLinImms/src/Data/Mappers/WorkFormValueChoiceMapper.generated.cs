/*
 * Converts WorkFormValueChoice to and from its DTO. Both directions delegate entirely to
 * EavChoiceValueMapper and return the output object the caller supplied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueChoiceMapper
    {
        internal static WorkFormValueChoice Map(WorkFormValueChoice_DTO input, WorkFormValueChoice output, IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueChoice_DTO Map(WorkFormValueChoice input, WorkFormValueChoice_DTO output, IMapper mapper)
        {
            EavChoiceValueMapper.Map(input, output, mapper);

            return output;
        }
    }
}
