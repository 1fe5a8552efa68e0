/*
 * URL custom fields use the text layout unchanged, passing the field, the autocomplete provider
 * and the disposables to its constructor.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public sealed class CustomFieldUrlFieldLayout : CustomFieldTextLayout
    {
        public CustomFieldUrlFieldLayout(
            CustomField customField,
            IAutoCompleteProvider autoCompleteProvider,
            CompositeDisposable disposables)
            : base(customField, autoCompleteProvider, disposables)
        {
        }
    }
}
