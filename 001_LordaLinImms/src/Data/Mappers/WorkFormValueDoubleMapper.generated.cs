/*
 * Converts WorkFormValueDouble to and from its DTO. Both directions delegate entirely to
 * EavDoubleMapper and return the output object passed in.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueDoubleMapper
    {
        internal static WorkFormValueDouble Map(WorkFormValueDouble_DTO input, WorkFormValueDouble output, IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueDouble_DTO Map(WorkFormValueDouble input, WorkFormValueDouble_DTO output, IMapper mapper)
        {
            EavDoubleMapper.Map(input, output, mapper);

            return output;
        }
    }
}
