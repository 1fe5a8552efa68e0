/*
 * Exposes the value lists of the current asset edit action through the IHasActionWithEavValues
 * interface and lets callers prune its file values. Each property reads Action when called and
 * yields null if Action or that list is null.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public abstract class AssetEditSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>, IHasActionWithEavValues
    where TServerAction : EntityEavEditAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO>
{
    #region IHasActionWithEavValues

    /// <summary>
    /// Cast plus ToList builds a new list on each read, so editing the returned list leaves the
    /// action unchanged.
    /// </summary>
    public IList<EavChoiceValue_DTO>? ChoiceValues => Action?.ChoiceValues?.Cast<EavChoiceValue_DTO>().ToList();
    public IList<EavDatetime_DTO>? DatetimeValues => Action?.DatetimeValues?.Cast<EavDatetime_DTO>().ToList();
    public IList<EavDouble_DTO>? DoubleValues => Action?.DoubleValues?.Cast<EavDouble_DTO>().ToList();
    public IList<EavLong_DTO>? LongValues => Action?.LongValues?.Cast<EavLong_DTO>().ToList();
    public IList<EavString_DTO>? StringValues => Action?.StringValues?.Cast<EavString_DTO>().ToList();
    public IList<EavFile_DTO>? FileValues => Action?.FileValues?.Cast<EavFile_DTO>().ToList();
    /// <summary>
    /// Unlike the others, this returns the action's own list, so changes made through it do reach
    /// the action.
    /// </summary>
    public IList<EavValue_DTO>? DeletedValues => Action?.DeletedValues;
    public IList<EavFile_DTO>? DeletedFileValues => Action?.DeletedFileValues?.Cast<EavFile_DTO>().ToList();

    #endregion

    /// <summary>
    /// Update the list of remaining files
    /// </summary>
    public void UpdateFileValues(IEnumerable<EavFile_DTO> files)
    {
        // With no action or file list there is nothing to prune, and files is never enumerated.
        if (Action?.FileValues == null) return;

        // Files are matched only by Uuid: action files A, B, C kept against B, C, D leaves B, C,
        // and D is not added.
        var fileUuids = files.Select(file => file.Uuid).ToHashSet();
        Action.FileValues = Action.FileValues.Where(it => fileUuids.Contains(it.Uuid)).ToList();
    }
}
