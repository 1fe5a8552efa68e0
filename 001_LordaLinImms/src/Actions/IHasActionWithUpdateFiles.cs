using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Interface for actions that have update files.
/// </summary>
public interface IHasActionWithUpdateFiles
{
    /// <summary>
    /// Files attached to the update itself, as opposed to files held in EAV custom fields.
    /// </summary>
    ICollection<UpdateFile_DTO> UpdateFiles { get; }
}
