/*
 * Shows a custom field holding double values, built on the numeric layout. UpdateItems fetches
 * auto-complete suggestions for the field's attribute once and shares them across a new row per
 * visible value. It then sets the copy-previous-values button for form fields and toggles the add
 * button. The nested row type adds no behaviour of its own and only fixes the value type as
 * double?.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public sealed class CustomFieldDoubleFieldLayout : CustomFieldNumericLayout
    {
        protected override string TemplateKey
        {
            get
            {
                return "DoubleFieldTemplate";
            }
        }
        public CustomFieldDoubleFieldLayout(CustomField customField, IAutoCompleteProvider autoCompleteProvider, CompositeDisposable disposables) : base(customField, autoCompleteProvider, disposables)
        {
            InitializeComponent();
        }

        protected override void UpdateItems()
        {
            // Fetched once per rebuild and made into a list, so every row shares one collection
            // instead of querying per row.
            var autoCompleteItems =
                AutoCompleteProvider.GetItems(CustomField.TypeAttributeModel.Attribute.Uuid).ToList();

            var doubleFieldValueItems = CustomField.VisibleValues.Select(it =>
                new DoubleFieldValueItem(CustomField, it, autoCompleteItems, OnDeleteButtonClick, OnValueChanged)).ToList();

            CustomFieldValueItems.Clear();
            CustomFieldValueItems.AddRange(doubleFieldValueItems);

            // The copy button is set only for form fields with at least one previous value;
            // otherwise its content and command stay unchanged.
            if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
            {
                // Unlike dates, previous values are joined unformatted, so 1.5 and 2 give "1.5,
                // 2".
                CopyPreviousValues.Content = string.Join(", ", CustomField.PreviousValues.Select(it => it.Value));
                CopyPreviousValues.Command = new AsyncCommand(() => HandleCopyPreviousValuesClick(CustomField));
            }

            // The add button's visibility is reset on every rebuild from ShouldDisplayAddRow.
            if (ShouldDisplayAddRow())
            {
                AddButton.Visibility = Visibility.Visible;
            }
            else
            {
                AddButton.Visibility = Visibility.Collapsed;
            }
        }

        public sealed class DoubleFieldValueItem : NumericFieldValueItem<double?>
        {
            public DoubleFieldValueItem(CustomField customField, CustomFieldValue customFieldValue, ICollection<string> autoCompleteItems, Action<CustomFieldItem> deleteButtonClickCallback, Action onValueChanged) : base(customField, customFieldValue, autoCompleteItems, deleteButtonClickCallback, onValueChanged)
            {
            }
        }
    }
}
