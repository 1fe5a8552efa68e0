/*
 * Base layout for text-valued custom fields: it builds one StringFieldValueItem per visible value.
 * Each item gets the autocomplete suggestions for the field's attribute and callbacks for delete,
 * value change, barcode scans and clearing. For form fields that have previous values, it also
 * shows those values as a copy button. Subclasses can override ClearButtonClick; by default it
 * clears at once.
 */
using DynamicData;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public class CustomFieldTextLayout : CustomFieldLayout
    {
        private readonly IAutoCompleteProvider autoCompleteProvider;

        protected override string TemplateKey => "TextFieldTemplate";

        /// <summary>
        /// Protected, so only derived layouts such as the text and URL layouts create it; a null
        /// provider throws here.
        /// </summary>
        protected CustomFieldTextLayout(
            CustomField customField,
            IAutoCompleteProvider autoCompleteProvider,
            CompositeDisposable disposables)
            : base(customField, disposables)
        {
            InitializeComponent();

            this.autoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        }

        protected override void UpdateItems()
        {
            // Suggestions are fetched by the attribute's Uuid and materialised once per rebuild,
            // so the provider is queried once, not once per item.
            var autoCompleteItems = autoCompleteProvider.GetItems(CustomField.TypeAttributeModel.Attribute.Uuid).ToList();

            var items = CustomField.VisibleValues
                .Select(cfValue =>
                    new StringFieldValueItem(
                        CustomField,
                        cfValue,
                        OnDeleteButtonClick,
                        OnValueChanged,
                        autoCompleteItems,
                        OnBarcodeScanned,
                        ClearButtonClick))
                .ToList();

            CustomFieldValueItems.Clear();
            CustomFieldValueItems.AddRange<CustomFieldItem>(items);

            // Set only for form fields with previous values, otherwise left as before; e.g.
            // previous values "A" and "B" give the content "A, B".
            if (CustomField.Type == CustomFieldType.Form && CustomField.PreviousValues.Count > 0)
            {
                CopyPreviousValues.Content = string.Join(", ", CustomField.PreviousValues.Select(it => it.Value));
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

        protected virtual void ClearButtonClick(CustomFieldItem customFieldItem)
        {
            customFieldItem.ClearValue();
        }

        /// <summary>
        /// Scanned text is appended to the current value, or replaces it when the value is null or
        /// empty; e.g. "AB" plus scan "12" gives "AB12". The cast holds for the items built in
        /// UpdateItems.
        /// </summary>
        private static void OnBarcodeScanned(CustomFieldItem fieldItem, string barcode)
        {
            var model = (StringFieldValueItem)fieldItem;
            model.FieldValue = string.IsNullOrEmpty(model.FieldValue) ? barcode : model.FieldValue + barcode;
        }

        /// <summary>
        /// Editable string item with a length limit, its own autocomplete collection and a clear
        /// button whose visibility follows the value.
        /// </summary>
        public sealed class StringFieldValueItem : CustomFieldItem<string>
        {
            private bool showClearButton;

            public DynamicData.Binding.IObservableCollection<string> AutoCompleteItems { get; private set; }

            public int MaxLength { get; }

            public bool ShowClearButton
            {
                get => showClearButton;
                private set => SetProperty(ref showClearButton, value);
            }

            public DelegateCommand ClearItemCommand { get; }

            public StringFieldValueItem(
                CustomField customField,
                CustomFieldValue customFieldValue,
                Action<CustomFieldItem> deleteButtonClickCallback,
                Action? onValueChanged,
                ICollection<string> autoCompleteItems,
                Action<CustomFieldItem, string> onBarcodeScanned,
                Action<CustomFieldItem>? clearButtonClickCallback = null)
                : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged, onBarcodeScanned: onBarcodeScanned)
            {
                // With no MaxLength on the attribute, int.MaxValue is used, so the length is in
                // effect unlimited.
                MaxLength = customField.TypeAttributeModel.Attribute.MaxLength ?? int.MaxValue;
                // At first the button shows only when the field is editable and has a value; later
                // updates check only for null, so an empty string still shows it.
                ShowClearButton = !customField.IsReadOnly && FieldValue != null;
                AutoCompleteItems = new DynamicData.Binding.ObservableCollectionExtended<string>(autoCompleteItems);

                // The command hands this item to the layout's clear handler; if no callback was
                // given, it does nothing.
                ClearItemCommand = new DelegateCommand(_ => clearButtonClickCallback?.Invoke(this));
            }

            protected override void UpdateCustomFieldValue()
            {
                // Writes the edited text back to the model before the clear button's visibility is
                // recomputed.
                CustomFieldValue.Value = fieldValue;

                UpdateClearButtonVisibility();
            }

            private void UpdateClearButtonVisibility()
            {
                ShowClearButton = FieldValue != null;
            }
        }
    }
}
