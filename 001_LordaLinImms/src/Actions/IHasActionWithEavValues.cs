using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Interface for actions that contain collections of EAV (Entity-Attribute-Value) objects.
/// </summary>
public interface IHasActionWithEavValues
{
    /// <summary>
    /// Each list holds values of one EAV data type. Deleted values are listed separately, so a
    /// single update can carry both new and removed values.
    /// </summary>
    IList<EavChoiceValue_DTO> ChoiceValues { get; }
    IList<EavDatetime_DTO> DatetimeValues { get; }
    IList<EavDouble_DTO> DoubleValues { get; }
    IList<EavLong_DTO> LongValues { get; }
    IList<EavString_DTO> StringValues { get; }
    IList<EavFile_DTO> FileValues { get; }
    IList<EavValue_DTO> DeletedValues { get; }
    /// <summary>
    /// Deleted files are kept apart from other deleted values because file entries carry file
    /// metadata.
    /// </summary>
    IList<EavFile_DTO> DeletedFileValues { get; }

    /// <summary>
    /// Updates file values with new file metadata (e.g. after upload).
    /// </summary>
    void UpdateFileValues(IEnumerable<EavFile_DTO> files);
}
