/*
 * Presents a case update action's attribute values and attached files through the client DTO
 * types, and lets callers trim the action's file values. Each getter reads the wrapped Action when
 * it is called, returns null if the action or its list is missing, and otherwise casts into a
 * newly built list.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using SRUpdate = LordaLin.Imms.Client.SRUpdate;

namespace LordaLin.Imms.Actions
{
    public abstract class CaseUpdateSnapshot<TServerAction> : EntityUpdateSnapshot<TServerAction>, IHasActionWithEavValues, IHasActionWithUpdateFiles
        where TServerAction : EntityUpdateAction<SR_MDTO, SRAttributeString_DTO, SRAttributeLong_DTO, SRAttributeDouble_DTO, SRAttributeChoice_DTO, SRAttributeDatetime_DTO, SRAttributeFile_DTO, SRUpdate_MDTO>
    {
        public IList<EavChoiceValue_DTO>? ChoiceValues { get => Action?.ChoiceValues?.Cast<EavChoiceValue_DTO>().ToList(); }

        public IList<EavDatetime_DTO>? DatetimeValues { get => Action?.DatetimeValues?.Cast<EavDatetime_DTO>().ToList(); }

        public IList<EavDouble_DTO>? DoubleValues { get => Action?.DoubleValues?.Cast<EavDouble_DTO>().ToList(); }

        public IList<EavLong_DTO>? LongValues { get => Action?.LongValues?.Cast<EavLong_DTO>().ToList(); }

        public IList<EavString_DTO>? StringValues { get => Action?.StringValues?.Cast<EavString_DTO>().ToList(); }

        public IList<EavFile_DTO>? FileValues { get => Action?.FileValues?.Cast<EavFile_DTO>().ToList(); }
        /// <summary>
        /// Returns the action's list as it stands, without the cast and copy the other getters
        /// make.
        /// </summary>
        public IList<EavValue_DTO>? DeletedValues { get => Action?.DeletedValues; }
        public IList<EavFile_DTO>? DeletedFileValues { get => Action?.DeletedFileValues?.Cast<EavFile_DTO>().ToList(); }

        public ICollection<UpdateFile_DTO>? UpdateFiles { get => Action?.EntityUpdate?.Files; }

        public SRUpdate UpdateTemplate { get; init; }

        public void UpdateFileValues (IEnumerable<EavFile_DTO> files)
        {
            // With no action or no file list there is nothing to filter.
            if (Action?.FileValues == null)
            {
                return;
            }
            // Keeps only the file values whose Uuid appears in files, in their existing order; for
            // example, A, B, C filtered by B leaves B, and an empty files clears the list.
            var fileUuids = files.Select(file => file.Uuid).ToHashSet();
            Action.FileValues = Action.FileValues.Where(it => fileUuids.Contains(it.Uuid)).ToList();
        }
    }
}
