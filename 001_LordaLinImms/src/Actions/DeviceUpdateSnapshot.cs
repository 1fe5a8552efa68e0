/*
 * Exposes the attribute value lists and attached files of a device update action held by the
 * snapshot, and trims its file values to a given set. Each value-list property pattern-matches
 * Action against the device EntityUpdateAction type and, when the list exists, copies it into a
 * new list cast to the base EAV value type. A null Action or a null list yields null.
 * UpdateFileValues is the only member here that changes state.
 */
using System.Linq;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

/// <summary>
/// TServerAction is constrained to the device EntityUpdateAction, so the type tests and casts below
/// can fail only when Action is null.
/// </summary>
public abstract class DeviceUpdateSnapshot<TServerAction> : LordaLin.Imms.Actions.Queue.EntityUpdateSnapshot<TServerAction>, IHasActionWithEavValues, IHasActionWithUpdateFiles where TServerAction : LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> {
    /// <summary>
    /// Builds a new List from the action's choice values, each cast to EavChoiceValue_DTO, so edits
    /// to the result leave the action's own list untouched. Null when Action or its ChoiceValues is
    /// null.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavChoiceValue_DTO> ChoiceValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.ChoiceValues != null ? [.. dto.ChoiceValues.Cast<LordaLin.Imms.Client.EavChoiceValue_DTO>()] : null;

    /// <summary>
    /// Same copy-and-cast pattern, for datetime attribute values.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavDatetime_DTO> DatetimeValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.DatetimeValues != null ? [.. dto.DatetimeValues.Cast<LordaLin.Imms.Client.EavDatetime_DTO>()] : null;

    /// <summary>
    /// A missing double list yields null, not an empty list.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavDouble_DTO> DoubleValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.DoubleValues != null ? [.. dto.DoubleValues.Cast<LordaLin.Imms.Client.EavDouble_DTO>()] : null;

    /// <summary>
    /// Each read builds a new list, so two reads return different list objects.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavLong_DTO> LongValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.LongValues != null ? [.. dto.LongValues.Cast<LordaLin.Imms.Client.EavLong_DTO>()] : null;

    /// <summary>
    /// String attribute values, copied and upcast to EavString_DTO the same way.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavString_DTO> StringValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.StringValues != null ? [.. dto.StringValues.Cast<LordaLin.Imms.Client.EavString_DTO>()] : null;

    /// <summary>
    /// Reflects UpdateFileValues, since that method reassigns the Action.FileValues this property
    /// copies from.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavFile_DTO> FileValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.FileValues != null ? [.. dto.FileValues.Cast<LordaLin.Imms.Client.EavFile_DTO>()] : null;

    /// <summary>
    /// Unlike its neighbours, this returns the action's DeletedValues without building a new list,
    /// so changes made through the result act on what that property returns. Null when Action is
    /// null.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavValue_DTO> DeletedValues => (Action as LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO>)?.DeletedValues;

    /// <summary>
    /// Deleted file values, copied into a new list cast to EavFile_DTO.
    /// </summary>
    public System.Collections.Generic.IList<LordaLin.Imms.Client.EavFile_DTO> DeletedFileValues => Action is LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO> dto && dto.DeletedFileValues != null ? [.. dto.DeletedFileValues.Cast<LordaLin.Imms.Client.EavFile_DTO>()] : null;

    /// <summary>
    /// Yields null when Action or its EntityUpdate is null; otherwise returns the update's Files
    /// without copying it here.
    /// </summary>
    public System.Collections.Generic.ICollection<LordaLin.Imms.Client.UpdateFile_DTO> UpdateFiles => (Action as LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO>)?.EntityUpdate?.Files;

    /// <summary>
    /// Keeps only the entries of Action.FileValues whose Uuid appears in files, in their existing
    /// order. Example: FileValues with Uuids a, b, c and files with a, c, d leaves a, c, because
    /// nothing is ever added. An empty files sequence empties the list.
    /// </summary>
    public void UpdateFileValues(System.Collections.Generic.IEnumerable<LordaLin.Imms.Client.EavFile_DTO> files) {
        // With no list to filter, FileValues stays null instead of becoming empty.
        if (((LordaLin.Imms.Client.EntityUpdateAction<LordaLin.Imms.Client.Device_MDTO, LordaLin.Imms.Client.DeviceAttributeString_DTO, LordaLin.Imms.Client.DeviceAttributeLong_DTO, LordaLin.Imms.Client.DeviceAttributeDouble_DTO, LordaLin.Imms.Client.DeviceAttributeChoice_DTO, LordaLin.Imms.Client.DeviceAttributeDatetime_DTO, LordaLin.Imms.Client.DeviceAttributeFile_DTO, LordaLin.Imms.Client.DeviceUpdate_DTO>)Action)?.FileValues == null)
            return;

        // The HashSet gives constant-time membership tests and collapses duplicate Uuids. A null
        // files argument makes Select throw ArgumentNullException.
        System.Collections.Generic.HashSet<string> fileUuids = files.Select(file => file.Uuid).ToHashSet();

        // Assigns a new List rather than removing items, so a list read earlier from
        // Action.FileValues keeps its old contents.
        Action.FileValues = Action.FileValues.Where(it => fileUuids.Contains(it.Uuid)).ToList();
    }
}
