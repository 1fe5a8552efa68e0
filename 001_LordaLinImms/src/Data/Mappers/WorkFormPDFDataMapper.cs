/*
 * Converts PDF work-form data between entity and DTO. WorkFormDataMapper copies the shared base
 * fields first; then the file metadata is converted through IMapper and the file name is copied
 * unchanged. Each overload fills the output object it is given and returns it.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormPDFDataMapper
{
    internal static WorkFormPDFData Map(WorkFormPDFData_DTO input, WorkFormPDFData output, IMapper mapper)
    {
        WorkFormDataMapper.Map((WorkFormData_DTO) input, (WorkFormData) output, mapper);
        output.File                   = mapper.Map<FileMetaData>(input.File);
        output.FileName               = input.FileName;
        return output;
    }

    internal static WorkFormPDFData_DTO Map(WorkFormPDFData input, WorkFormPDFData_DTO output, IMapper mapper)
    {
        WorkFormDataMapper.Map((WorkFormData) input, (WorkFormData_DTO) output, mapper);
        output.File                   = mapper.Map<FileMetaData_DTO>(input.File);
        output.FileName               = input.FileName;
        return output;
    }
}
