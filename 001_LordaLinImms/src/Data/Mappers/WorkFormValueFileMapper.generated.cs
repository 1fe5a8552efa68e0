/*
 * Converts WorkFormValueFile to and from its DTO. All copying is delegated to EavFileMapper, and
 * each method returns the output it received.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkFormValueFileMapper
    {
        internal static WorkFormValueFile Map(WorkFormValueFile_DTO input, WorkFormValueFile output, IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);

            return output;
        }

        internal static WorkFormValueFile_DTO Map(WorkFormValueFile input, WorkFormValueFile_DTO output, IMapper mapper)
        {
            EavFileMapper.Map(input, output, mapper);

            return output;
        }
    }
}
