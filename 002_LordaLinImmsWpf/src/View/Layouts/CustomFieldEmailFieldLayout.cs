/*
 * Email field layout that adds nothing of its own, reusing the text layout with the same field,
 * auto-complete provider and disposables.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public sealed class CustomFieldEmailFieldLayout : CustomFieldTextLayout
    {
        public CustomFieldEmailFieldLayout(CustomField customField, IAutoCompleteProvider autoCompleteProvider, CompositeDisposable disposables) : base(customField, autoCompleteProvider, disposables)
        {
        }
    }
}
