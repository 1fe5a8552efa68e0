/*
 * Numeric layouts share an autocomplete provider and a row type that carries suggestions to the
 * template. The provider is required at construction and kept for subclasses to query when they
 * build rows.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public abstract class CustomFieldNumericLayout : CustomFieldLayout
{
    protected readonly IAutoCompleteProvider AutoCompleteProvider;

    protected CustomFieldNumericLayout(CustomField customField,
        IAutoCompleteProvider autoCompleteProvider, CompositeDisposable disposables) : base(customField, disposables)
    {
        // A null provider fails at construction rather than at the first rebuild.
        AutoCompleteProvider = autoCompleteProvider ?? throw new System.ArgumentNullException(nameof(autoCompleteProvider));
    }
    public abstract class NumericFieldValueItem<T>(
        CustomField customField,
        CustomFieldValue customFieldValue,
        ICollection<string> autoCompleteItems,
        System.Action<CustomFieldItem> deleteButtonClickCallback,
        System.Action onValueChanged)
        : CustomFieldItem<T>(customField, customFieldValue, deleteButtonClickCallback, onValueChanged)
    {
        /// <summary>
        /// The suggestions are copied into an observable collection, so later changes to the passed
        /// list are not seen by the row.
        /// </summary>
        public IObservableCollection<string> AutoCompleteItems { get; private set; } = new ObservableCollectionExtended<string>(autoCompleteItems);
    }
}
