/*
 * Converts PDF work-form revisions between entity and DTO. The shared revision fields are copied
 * by WorkFormRevisionMapper first, then the PDF-specific file details are added, and the same
 * output instance is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormPDFRevisionMapper
{
    internal static WorkFormPDFRevision Map(WorkFormPDFRevision_DTO input, WorkFormPDFRevision output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision_DTO) input, (WorkFormRevision) output, mapper);
        // The file metadata is a nested object, so it goes through IMapper to reach the
        // FileMetaData entity type, while FileName is a plain string copy.
        output.FileMetaData           = mapper.Map<FileMetaData>(input.FileMetaData);
        output.FileName               = input.FileName;
        return output;
    }

    internal static WorkFormPDFRevision_DTO Map(WorkFormPDFRevision input, WorkFormPDFRevision_DTO output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision) input, (WorkFormRevision_DTO) output, mapper);
        output.FileMetaData           = mapper.Map<FileMetaData_DTO>(input.FileMetaData);
        output.FileName               = input.FileName;
        return output;
    }
}
