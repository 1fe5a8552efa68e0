/*
 * Copies the file-type allow and prohibit lists between the instance-setting MDTO and the stored
 * FileTypeSetting in both directions. Like the feedback setting mapper, it needs no base mapper
 * and ignores the mapper argument. The four list fields are assigned directly, with no merging or
 * conversion.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FileTypeSettingMapper
{
    internal static FileTypeSetting Map(InstanceSettingFileTypeSetting_MDTO input, FileTypeSetting output, IMapper mapper)
    {
        output.AllowContentTypes = input.AllowContentTypes;
        output.AllowFileExtensions = input.AllowFileExtensions;
        output.ProhibitContentTypes = input.ProhibitContentTypes;
        output.ProhibitFileExtensions = input.ProhibitFileExtensions;
        return output;
    }

    internal static InstanceSettingFileTypeSetting_MDTO Map(FileTypeSetting input, InstanceSettingFileTypeSetting_MDTO output, IMapper mapper)
    {
        // Reverse assignment of the same four fields; keep both field lists in step.
        output.AllowContentTypes = input.AllowContentTypes;
        output.AllowFileExtensions = input.AllowFileExtensions;
        output.ProhibitContentTypes = input.ProhibitContentTypes;
        output.ProhibitFileExtensions = input.ProhibitFileExtensions;
        return output;
    }
}
