/*
 * Shows a date or date-time custom field as one editable row per visible value. UpdateItems
 * rebuilds those rows, wiring each one to the layout's delete and value-changed handlers. For form
 * fields that have earlier values, it also fills the copy-previous-values button, and it shows or
 * hides the add button. Deleting a row either flags the value or removes it, adds a blank row if
 * none are left, and rebuilds. Each row picks its picker from the attribute's datatype and
 * rechecks its delete button after every value update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using DynamicData;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public sealed class CustomFieldDateFieldLayout : CustomFieldLayout
    {
        protected override string TemplateKey
        {
            get
            {
                return "DateFieldTemplate";
            }
        }
        public CustomFieldDateFieldLayout(CustomField customField, CompositeDisposable disposables) : base(customField, disposables)
        {
            InitializeComponent();
        }

        protected override void UpdateItems()
        {
            // Rows are rebuilt from scratch on every call, so any state held by the old row
            // objects is dropped.
            var dateFieldValueItems = CustomField.VisibleValues.Select(it =>
                new DateFieldValueItem(CustomField, it, OnDeleteButtonClick, OnValueChanged)).ToList();

            CustomFieldValueItems.Clear();
            CustomFieldValueItems.AddRange(dateFieldValueItems);

            if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
            {
                CopyPreviousValues.Content = string.Join(", ", CustomField.PreviousValues.Select(it =>
                {
                    // A value that fails to parse becomes an empty string but keeps its slot, for
                    // example "01/02/24, , 03/04/24".
                    if (!DateTime.TryParse(it.Value.ToString(), out var val))
                    {
                        return string.Empty;
                    }

                    // Date attributes show only the date; others add a 12-hour time, so 2024-01-02
                    // 13:05 shows as "01/02/24 01:05 PM" under an English culture.
                    return val.ToString(it.Attribute.Datatype == EavDatatype.Date
                        ? "MM/dd/yy"
                        : "MM/dd/yy hh:mm tt");
                }));
                CopyPreviousValues.Command = new AsyncCommand(() => HandleCopyPreviousValuesClick(CustomField));
            }

            if (ShouldDisplayAddRow())
            {
                AddButton.Visibility = Visibility.Visible;
            }
            else
            {
                AddButton.Visibility = Visibility.Collapsed;
            }
        }

        protected override void OnDeleteButtonClick(CustomFieldItem customFieldItem)
        {
            // A value that is not new is only flagged IsDeleted and stays in Values; a new value
            // is removed outright.
            if (!customFieldItem.CustomFieldValue.IsNew)
            {
                customFieldItem.CustomFieldValue.IsDeleted = true;
            }
            else
            {
                CustomField.Values.Remove(customFieldItem.CustomFieldValue);
            }

            // Keeps at least one visible row: removing the last value adds a fresh one before the
            // rebuild.
            if (!CustomField.VisibleValues.Any())
            {
                OnAddButtonClick();
            }

            // Rows are a snapshot of VisibleValues, so they must be rebuilt after any change to
            // it.
            UpdateItems();
        }

        public sealed class DateFieldValueItem : CustomFieldItem<DateTime?>
        {
            public InputMode Mode { get; }

            public DateFieldValueItem(CustomField customField, CustomFieldValue customFieldValue,
                Action<CustomFieldItem> deleteButtonClickCallback, Action onValueChanged) : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged)
            {
                Mode = customFieldValue.Attribute.Datatype == EavDatatype.Date
                    ? InputMode.DatePicker
                    : InputMode.DateTimePicker;

                UpdateButtonVisibility();
            }

            protected override void UpdateCustomFieldValue()
            {
                // The visibility is rechecked after the base update because HasCurrentValue can
                // change with the new value.
                base.UpdateCustomFieldValue();

                UpdateButtonVisibility();
            }

            private void UpdateButtonVisibility()
            {
                // Delete shows only on editable, optional fields where other rows exist or this
                // row holds a value, so a lone empty row gets no delete button.
                ShowDeleteButton = !CustomField.IsReadOnly && !CustomField.IsRequired &&
                                   (CustomField.VisibleValues.Count > 1 || CustomFieldValue.HasCurrentValue());
            }
        }
    }
}
