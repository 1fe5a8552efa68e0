using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Interface for actions that have an associated work form data file.
/// </summary>
public interface IHasActionWithWorkFormDataFile
{
    /// <summary>
    /// Gets the work form data file associated with this action.
    /// </summary>
    FileMetaData_DTO? WorkFormDataFile { get; }
}
