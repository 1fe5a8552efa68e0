/*
 * Exposes the wrapped asset update action's EAV value lists to code that works through the
 * IHasActionWithEavValues and IHasActionWithUpdateFiles interfaces. Each typed getter builds a new
 * list by casting the action's elements, and returns null when the action or its list is null.
 * UpdateFileValues trims the action's file values down to those whose Uuid appears in a given set.
 */
using System.Runtime.CompilerServices;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;

namespace LordaLin.Imms.Actions;

public abstract class AssetUpdateSnapshot<TServerAction>()
    : EntityUpdateSnapshot<TServerAction>,
        IHasActionWithEavValues,
        IHasActionWithUpdateFiles
    where TServerAction : EntityUpdateAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO, AssetUpdate_DTO>
{
    /// <summary>
    /// Cast throws InvalidCastException if any element is not an EavChoiceValue_DTO; the same
    /// applies to the getters below.
    /// </summary>
    public IList<EavChoiceValue_DTO>? ChoiceValues =>
        Action?.ChoiceValues?.Cast<EavChoiceValue_DTO>()?.ToList();

    public IList<EavDatetime_DTO>? DatetimeValues =>
        Action?.DatetimeValues?.Cast<EavDatetime_DTO>()?.ToList();

    public IList<EavDouble_DTO>? DoubleValues =>
        Action?.DoubleValues?.Cast<EavDouble_DTO>()?.ToList();

    public IList<EavLong_DTO>? LongValues =>
        Action?.LongValues?.Cast<EavLong_DTO>()?.ToList();

    public IList<EavString_DTO>? StringValues =>
        Action?.StringValues?.Cast<EavString_DTO>()?.ToList();

    public IList<EavFile_DTO>? FileValues =>
        Action?.FileValues?.Cast<EavFile_DTO>()?.ToList();

    /// <summary>
    /// Unlike the other getters, this returns the action's own list rather than a new copy.
    /// </summary>
    public IList<EavValue_DTO>? DeletedValues => Action?.DeletedValues;

    public IList<EavFile_DTO>? DeletedFileValues =>
        Action?.DeletedFileValues?.Cast<EavFile_DTO>()?.ToList();

    public ICollection<UpdateFile_DTO>? UpdateFiles => Action?.EntityUpdate?.Files;

    public void UpdateFileValues(IEnumerable<EavFile_DTO> files)
    {
        if (Action?.FileValues == null)
        {
            return;
        }

        // A hash set makes each Contains check constant time; duplicate Uuids in files collapse
        // into one entry.
        var fileUuids = files.Select(file => file.Uuid).ToHashSet();

        // Values are matched by Uuid only, e.g. keeping {a, c} from action values {a, b, c}. An
        // empty files input clears the list.
        Action.FileValues = Action.FileValues?
            .Where(it => fileUuids.Contains(it.Uuid))
            .ToList()!;
    }
}
