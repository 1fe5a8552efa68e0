/*
 * Read-only display items for custom field values. The base class keeps the value and holds its
 * string form as FieldValue. The text item adds a multiline flag that its creator sets.
 */
using LordaLin.Imms.Data;
using DataObject = LordaLin.Imms.Data.DataObject;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public abstract class CustomFieldValueItem : DataObject
    {
        protected readonly CustomFieldValue CustomFieldValue;

        private string fieldValue;

        public string FieldName { get; }

        public string FieldValue
        {
            get => fieldValue;
            protected set => SetProperty(ref fieldValue, value);
        }

        protected CustomFieldValueItem(CustomFieldValue customFieldValue, bool isFirstCustomFieldValue)
        {
            CustomFieldValue = customFieldValue ?? throw new ArgumentNullException(nameof(customFieldValue));
            // Only the first value of a field carries the attribute name, so the label appears
            // once above a list of values.
            FieldName = isFirstCustomFieldValue ? customFieldValue.Attribute.Name : string.Empty;
            FieldValue = customFieldValue.StringValue();
        }
    }

    public class CustomFieldValueTextItem : CustomFieldValueItem
    {
        public CustomFieldValueTextItem(CustomFieldValue customFieldValue, bool isFirstCustomFieldValue)
            : base(customFieldValue, isFirstCustomFieldValue)
        {
        }

        public bool IsMultiline { get; set; }
    }
}
