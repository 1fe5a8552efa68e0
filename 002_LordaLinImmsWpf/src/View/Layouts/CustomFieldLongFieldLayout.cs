/*
 * Builds long-integer rows for a numeric custom field, each carrying autocomplete suggestions
 * looked up by the attribute's Uuid. Its UpdateItems replaces the base rebuild with
 * LongFieldValueItem rows. For form fields that have previous values, it also fills the copy
 * button with those values and binds it to the confirmation-guarded copy, then applies the same
 * add-button rule as the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed class CustomFieldLongFieldLayout : CustomFieldNumericLayout
{
    /// <summary>
    /// Must name a DataTemplate in this control's Resources, which Configure uses for every row.
    /// </summary>
    protected override string TemplateKey => "LongFieldTemplate";

    public CustomFieldLongFieldLayout(CustomField customField,
        IAutoCompleteProvider autoCompleteProvider, CompositeDisposable disposables)
        : base(customField, autoCompleteProvider, disposables)
    {
        InitializeComponent();
    }

    protected override void UpdateItems()
    {
        // Suggestions are fetched once per rebuild and shared by every row built in this pass.
        var autoCompleteItems = AutoCompleteProvider
            .GetItems(CustomField.TypeAttributeModel.Attribute.Uuid).ToList();
        var customFieldValues = CustomField.VisibleValues.Select(
                it => new LongFieldValueItem(CustomField, it, autoCompleteItems,
                    OnDeleteButtonClick, OnValueChanged))
            .ToList();
        CustomFieldValueItems.Clear();
        CustomFieldValueItems.AddRange(customFieldValues);
        // For previous values 4 and 7 the button reads "4, 7"; when the condition fails the button
        // keeps whatever content and command it had before.
        if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
        {
            CopyPreviousValues.Content = string.Join(", ",
                CustomField.PreviousValues.Select(it => it.Value));
            CopyPreviousValues.Command =
                new AsyncCommand(() => HandleCopyPreviousValuesClick(CustomField));
        }
        if (ShouldDisplayAddRow())
            AddButton.Visibility = Visibility.Visible;
        else
            AddButton.Visibility = Visibility.Collapsed;
    }
    
    /// <summary>
    /// Adds no behaviour; it fixes the numeric row type to long?, so a stored value that is not a
    /// long starts as null.
    /// </summary>
    public sealed class LongFieldValueItem : NumericFieldValueItem<long?>
    {
        public LongFieldValueItem(CustomField customField, CustomFieldValue customFieldValue,
            ICollection<string> autoCompleteItems, Action<CustomFieldItem> deleteButtonClickCallback,Action onValueChanged)
            : base(customField, customFieldValue, autoCompleteItems, deleteButtonClickCallback, onValueChanged)
        {
        }
    }
}
