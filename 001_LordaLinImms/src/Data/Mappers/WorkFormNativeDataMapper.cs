/*
 * Copies native work-form data in both directions between the entity WorkFormNativeData and its
 * two transfer shapes, WorkFormNativeData_DTO and WorkFormNativeData_MDTO. Every overload fills
 * the output object it is handed and returns that same instance; none creates one. The _MDTO
 * overloads first run the matching _DTO overload, then add six typed value collections. The _DTO
 * overloads first pass the shared base fields to WorkFormDataMapper, then copy the comment, six
 * Data* collections and the form result. On the entity side collections are observable hash sets,
 * and on the DTO side they are arrays.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormNativeDataMapper
{
    internal static WorkFormNativeData Map(WorkFormNativeData_MDTO input, WorkFormNativeData output, IMapper mapper)
    {
        // The cast selects the _DTO overload, so the base fields, comment and Data* collections
        // are filled first. Without it, the call would bind back to this method and recurse.
        Map((WorkFormNativeData_DTO) input, output, mapper);
        // Because of ?., a null collection on the input stays null on the output rather than
        // becoming an empty set. Each element that is present is converted through mapper.
        output.ChoiceValues       = input.ChoiceValues      ?.Map<WorkFormValueChoice>(mapper).ToObservableHashSet();
        output.DatetimeValues     = input.DatetimeValues    ?.Map<WorkFormValueDatetime>(mapper).ToObservableHashSet();
        output.DoubleValues       = input.DoubleValues      ?.Map<WorkFormValueDouble>(mapper).ToObservableHashSet();
        output.FileValues         = input.FileValues        ?.Map<WorkFormValueFile>(mapper).ToObservableHashSet();
        output.LongValues         = input.LongValues        ?.Map<WorkFormValueLong>(mapper).ToObservableHashSet();
        output.StringValues       = input.StringValues      ?.Map<WorkFormValueString>(mapper).ToObservableHashSet();
        return output;
    }

    /// <summary>
    /// This mirrors the overload above in the same order: the base part goes through the _DTO
    /// overload, then the six value collections are materialised with ToArray.
    /// </summary>
    internal static WorkFormNativeData_MDTO Map(WorkFormNativeData input, WorkFormNativeData_MDTO output, IMapper mapper)
    {
        Map(input, (WorkFormNativeData_DTO) output, mapper);
        output.ChoiceValues       = input.ChoiceValues      ?.Map<WorkFormValueChoice_DTO>(mapper).ToArray();
        output.DatetimeValues     = input.DatetimeValues    ?.Map<WorkFormValueDatetime_DTO>(mapper).ToArray();
        output.DoubleValues       = input.DoubleValues      ?.Map<WorkFormValueDouble_DTO>(mapper).ToArray();
        output.FileValues         = input.FileValues        ?.Map<WorkFormValueFile_DTO>(mapper).ToArray();
        output.LongValues         = input.LongValues        ?.Map<WorkFormValueLong_DTO>(mapper).ToArray();
        output.StringValues       = input.StringValues      ?.Map<WorkFormValueString_DTO>(mapper).ToArray();
        return output;
    }

    internal static WorkFormNativeData Map(WorkFormNativeData_DTO input, WorkFormNativeData output, IMapper mapper)
    {
        // WorkFormDataMapper copies the fields declared on WorkFormData, the base that native and
        // PDF data share, before the native-only fields are set.
        WorkFormDataMapper.Map((WorkFormData_DTO) input, (WorkFormData) output, mapper);
        output.Comment                = input.Comment;
        output.DataChoiceValues       = input.DataChoiceValues      ?.Map<WorkFormDataChoice>(mapper).ToObservableHashSet();
        output.DataDatetimeValues     = input.DataDatetimeValues    ?.Map<WorkFormDataDatetime>(mapper).ToObservableHashSet();
        output.DataDoubleValues       = input.DataDoubleValues      ?.Map<WorkFormDataDouble>(mapper).ToObservableHashSet();
        output.DataFileValues         = input.DataFileValues        ?.Map<WorkFormDataFile>(mapper).ToObservableHashSet();
        output.DataLongValues         = input.DataLongValues        ?.Map<WorkFormDataLong>(mapper).ToObservableHashSet();
        output.DataStringValues       = input.DataStringValues      ?.Map<WorkFormDataString>(mapper).ToObservableHashSet();
        output.FormResult             = input.FormResult;
        return output;
    }

    /// <summary>
    /// This is the entity-to-DTO counterpart of the overload above. The six Data* collections
    /// become arrays, a null collection stays null, and Comment and FormResult are copied
    /// unchanged.
    /// </summary>
    internal static WorkFormNativeData_DTO Map(WorkFormNativeData input, WorkFormNativeData_DTO output, IMapper mapper)
    {
        WorkFormDataMapper.Map((WorkFormData) input, (WorkFormData_DTO) output, mapper);
        output.Comment                = input.Comment;
        output.DataChoiceValues       = input.DataChoiceValues      ?.Map<WorkFormDataChoice_DTO>(mapper).ToArray();
        output.DataDatetimeValues     = input.DataDatetimeValues    ?.Map<WorkFormDataDatetime_DTO>(mapper).ToArray();
        output.DataDoubleValues       = input.DataDoubleValues      ?.Map<WorkFormDataDouble_DTO>(mapper).ToArray();
        output.DataFileValues         = input.DataFileValues        ?.Map<WorkFormDataFile_DTO>(mapper).ToArray();
        output.DataLongValues         = input.DataLongValues        ?.Map<WorkFormDataLong_DTO>(mapper).ToArray();
        output.DataStringValues       = input.DataStringValues      ?.Map<WorkFormDataString_DTO>(mapper).ToArray();
        output.FormResult             = input.FormResult;
        return output;
    }
}
