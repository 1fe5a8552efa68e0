/*
 * Shows a custom field whose values are picked from a sorted list of AttributeChoice entries. Each
 * visible value gets a ChoiceFieldValueItem that holds the choice texts and the selected text.
 * Changing the selection writes the matching AttributeChoice back, reapplies the field's choice
 * filters, updates the deleted flag and notifies the layout. Deleting a row flags, removes or
 * clears it, then reapplies the filters and rebuilds every item from VisibleValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using DynamicData;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public class CustomFieldChoiceFieldLayout : CustomFieldLayout
{
    #region Public Classes

    public class ChoiceFieldValueItem : CustomFieldItem
    {
        #region Private Fields

        /// <summary>
        /// The AttributeChoice entries behind Choices, kept so that a selected text can be mapped
        /// back to its entry.
        /// </summary>
        private readonly List<AttributeChoice> choiceValues;
        private string? selectedItem;

        #endregion

        #region Public Properties

        public IList<string> Choices { get; protected set; }

        #endregion

        #region Public Properties

        public string? SelectedItem
        {
            get => selectedItem;

            set
            {
                if (Choices.IndexOf(value!) < Choices.Count)
                {
                    selectedItem = value;
                    HandleValueChanged();
                }
            }
        }

        #endregion

        #region Public Constructor Methods

        public ChoiceFieldValueItem(
            CustomField customField,
            CustomFieldValue customFieldValue,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action? onValueChanged)
            : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged)
        {
            {
                choiceValues = customField.GetSortedChoiceValues();
                Choices = [.. choiceValues.Select(it => it.Value)];

                // A missing stored value falls back to the base item's DefaultValue before it is
                // matched against the choices.
                var customFieldValueValue = customFieldValue.Value ?? DefaultValue;

                if (customFieldValueValue is AttributeChoice choice)
                {
                    // Assigned to the field rather than through SelectedItem, so building an item
                    // does not run HandleValueChanged or rewrite the stored value. A text not
                    // found in Choices leaves the selection null.
                    selectedItem = Choices.FirstOrDefault(it => it == choice.Value);
                }
            }
        }

        #endregion

        #region Protected Methods

        protected virtual void HandleValueChanged()
        {
            // The stored value is written before the filters and the deleted flag are updated. A
            // null selection, or one with no matching text, stores null.
            CustomFieldValue.Value = choiceValues.FirstOrDefault(it => it.Value == selectedItem);

            CustomField.ApplyChoiceValueFilters();
            UpdateIsDeleted();

            OnValueChanged?.Invoke();
        }

        private void UpdateIsDeleted()
        {
            // New values, and values HasValidValue rejects, keep their flag unchanged. For a saved
            // value, clearing the selection marks it deleted, and picking a listed choice again
            // unmarks it.
            if (CustomFieldValue.IsNew || !CustomField.HasValidValue(CustomFieldValue))
            {
                return;
            }

            var selectedChoice = choiceValues.FirstOrDefault(it => it.Value == selectedItem);

            CustomFieldValue.IsDeleted = selectedItem is null || selectedChoice is null;
        }

        #endregion
    }

    #endregion
    #region Protected Properties

    protected override string TemplateKey => "ChoiceFieldTemplate";

    #endregion

    #region Public Constructor Methods

    public CustomFieldChoiceFieldLayout(CustomField customField, CompositeDisposable disposables)
        : base(customField, disposables)
    {
        InitializeComponent();
    }

    #endregion

    #region Protected Methods

    protected override void UpdateItems()
    {
        var customFieldValueItems = CustomField.VisibleValues.Select(cfValue =>
            new ChoiceFieldValueItem(CustomField, cfValue, OnDeleteButtonClick, OnValueChanged)
        ).ToList();

        CustomFieldValueItems.Clear();

        CustomFieldValueItems.AddRange(customFieldValueItems);

        if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
        {
            // Only previous values of Choice datatype with non-blank choice text are listed. For
            // example, stored choices with texts "Red", null and blank give the label "Red".
            CopyPreviousValues.Content = string.Join(", ", CustomField.PreviousValues.Where(customFieldValue =>
                customFieldValue?.Attribute?.Datatype == EavDatatype.Choice &&
                !string.IsNullOrWhiteSpace(((AttributeChoice?)customFieldValue.Value)?.Value))
                .Select(static customFieldValue => ((AttributeChoice)customFieldValue.Value).Value).ToArray());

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
            // The last visible row is cleared through the item rather than removed.
            customFieldItem.ClearValue();
        }

        // After every delete, the filters are reapplied and every item is rebuilt from
        // VisibleValues before the layout is notified.
        CustomField.ApplyChoiceValueFilters();

        UpdateItems();

        OnValueChanged?.Invoke();
    }

    #endregion
}
