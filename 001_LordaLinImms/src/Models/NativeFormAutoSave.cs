/*
 * Auto-save snapshot of a native form, keeping its comments and each custom field's values keyed
 * by attribute uuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models
{
    public class NativeFormAutoSave : BaseAutoSave
    {
        public string? Comments { get; set; }
        public IDictionary<string, CustomFieldValue[]>? CustomFieldsValuesMap { get; set; }

        private NativeFormAutoSave() { }

        public NativeFormAutoSave(EntityNativeFormModel model) : base(model)
        {
            ArgumentNullException.ThrowIfNull(model);

            Comments = model.Comments;
            // Flattens all groups into one map; ToDictionary throws if two fields share a uuid,
            // and ToArray copies each value list.
            CustomFieldsValuesMap = model.GroupTypeMap.Values.SelectMany(it => it)
                .ToDictionary(it => it.TypeAttributeModel.Attribute.Uuid, it => it.Values.ToArray());
        }
    }
}
