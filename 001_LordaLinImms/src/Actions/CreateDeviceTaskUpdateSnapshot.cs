/*
 * Wraps a device-task update action and exposes its EAV value lists as typed lists. Each read
 * builds a new list by casting, or yields null when the action or list is absent, and
 * UpdateFileValues narrows the action's file values.
 */
using LordaLin.Imms.Client;
using System.Collections.Generic;
using System.Linq;
using DeviceTaskUpdate = LordaLin.Imms.Client.DeviceTaskUpdate;

namespace LordaLin.Imms.Actions;

public sealed class CreateDeviceTaskUpdateSnapshot : DeviceTaskUpdateSnapshot<DeviceTaskUpdate>, IHasActionWithEavValues
{
    public override string Description => $"Device Task Update: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    public IList<EavChoiceValue_DTO> ChoiceValues => Action?.ChoiceValues?.Cast<EavChoiceValue_DTO>()?.ToList();

    public IList<EavDatetime_DTO> DatetimeValues => Action?.DatetimeValues?.Cast<EavDatetime_DTO>()?.ToList();

    public IList<EavDouble_DTO> DoubleValues => Action?.DoubleValues?.Cast<EavDouble_DTO>()?.ToList();

    public IList<EavLong_DTO> LongValues => Action?.LongValues?.Cast<EavLong_DTO>()?.ToList();

    public IList<EavString_DTO> StringValues => Action?.StringValues?.Cast<EavString_DTO>()?.ToList();

    public IList<EavFile_DTO> FileValues => Action?.FileValues?.Cast<EavFile_DTO>()?.ToList();

    /// <summary>
    /// Unlike the other lists, this returns the action's own list, so changes to it reach the
    /// action.
    /// </summary>
    public IList<EavValue_DTO> DeletedValues => Action?.DeletedValues;

    public IList<EavFile_DTO> DeletedFileValues => Action?.DeletedFileValues?.Cast<EavFile_DTO>()?.ToList();

    public void UpdateFileValues(IEnumerable<EavFile_DTO> files)
    {
        if (Action?.FileValues is null)
            return;

        // For example, file values A, B, C with files A, C leave A, C in their order; duplicate
        // Uuids in files collapse in the set.
        var fileUuids = files.Select(it => it.Uuid).ToHashSet();
        Action.FileValues = Action.FileValues.Where(it => fileUuids.Contains(it.Uuid)).ToList();
    }
}
