/*
 * Phone-number layout that adds no behaviour of its own; it passes the field, the autocomplete
 * provider and the disposables straight to CustomFieldTextLayout.
 */
using System.Reactive.Disposables;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed class CustomFieldPhoneFieldLayout : CustomFieldTextLayout
{
    public CustomFieldPhoneFieldLayout(CustomField customField,
        IAutoCompleteProvider autoCompleteProvider, CompositeDisposable disposables)
        : base(customField, autoCompleteProvider, disposables)
    {
        
    }
}
