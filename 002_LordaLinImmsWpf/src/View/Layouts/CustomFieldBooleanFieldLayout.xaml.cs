/*
 * Shows a custom field whose values are yes/no flags. The layout builds one BooleanFieldValueItem
 * per visible value, offers previous answers as a copy button for form fields, and shows the add
 * button when the base class allows another row. Deleting a value either flags, removes or clears
 * it, depending on whether other values remain and whether it was ever saved. Each item converts
 * between the stored long and a nullable bool.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed class CustomFieldBooleanFieldLayout : CustomFieldLayout
{
    #region Protected Properties

    protected override string TemplateKey => "BooleanFieldTemplate";

    #endregion

    #region Public Constructor Methods

    public CustomFieldBooleanFieldLayout(CustomField customField, CompositeDisposable disposables)
        : base(customField, disposables)
    {
        InitializeComponent();

        // The grid's columns are replaced with a star column and an auto column. The first column
        // takes the spare width and the second sizes to its content.
        CustomFieldsGrid.ColumnDefinitions.Clear();

        CustomFieldsGrid.ColumnDefinitions.AddRange([
            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            new ColumnDefinition { Width = GridLength.Auto }
        ]);
    }

    #endregion

    #region Protected Methods

    protected override void UpdateItems()
    {
        var customFieldValueItems = CustomField.VisibleValues.Select(cfValue =>
            new BooleanFieldValueItem(CustomField, cfValue, OnDeleteButtonClick, OnValueChanged)
        ).ToList();

        CustomFieldValueItems.Clear();

        CustomFieldValueItems.AddRange(customFieldValueItems);

        if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
        {
            // Previous values become a comma-separated label. 1L is shown as Yes and anything
            // else, null included, as No; for example, 1L and 0L give "Yes, No".
            CopyPreviousValues.Content = string.Join(", ", CustomField.PreviousValues.Select(it =>
                it.Value is 1L ? "Yes" : "No"
            ));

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
        // When several values are visible, a saved value is only flagged IsDeleted so it stays in
        // Values, and an unsaved one is removed outright. The last visible value is cleared to
        // null instead, which keeps one row.
        if (CustomField.VisibleValues.Count > 1)
        {
            if (!customFieldItem.CustomFieldValue.IsNew)
            {
                customFieldItem.CustomFieldValue.IsDeleted = true;
            }
            else
            {
                CustomField.Values.Remove(customFieldItem.CustomFieldValue);
            }
        }
        else
        {
            customFieldItem.CustomFieldValue.Value = null;
        }
    }

    #endregion

    #region Other Types

    public sealed class BooleanFieldValueItem : CustomFieldItem<bool?>
    {
        #region Constructor Methods

        public BooleanFieldValueItem(
            CustomField customField,
            CustomFieldValue customFieldValue,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action? onValueChanged
            ) : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged)
        {
            // Only boxed 0L and 1L map to false and true. Null or any other value leaves
            // fieldValue null.
            fieldValue = customFieldValue.Value switch
            {
                0L => false,
                1L => true,
                _ => null
            };
        }

        #endregion

        #region Protected Methods

        protected override void UpdateCustomFieldValue()
        {
            // Null and false both write 0L, so an undetermined item is stored the same as No.
            CustomFieldValue.Value = FieldValue.HasValue && FieldValue.Value ? 1L : 0L;
        }

        #endregion
    }

    #endregion
}
