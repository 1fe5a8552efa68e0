/*
 * Text-field variant of the text layout whose clear button asks for confirmation first: it opens a
 * message dialog with continue and cancel buttons and clears the item only when the dialog returns
 * true.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public sealed class CustomFieldTextFieldLayout : CustomFieldTextLayout
    {
        public CustomFieldTextFieldLayout(
            CustomField customField,
            IAutoCompleteProvider autoCompleteProvider,
            CompositeDisposable disposables)
            : base(customField, autoCompleteProvider, disposables)
        {
        }

        protected override void ClearButtonClick(CustomFieldItem customFieldItem)
        {
            // Started without awaiting, so the click returns while the dialog is open.
            ClearValueAsync(customFieldItem).RunAndForget();
        }

        private static async Task ClearValueAsync(CustomFieldItem customFieldItem, CancellationToken ct = default)
        {
            // This is a static method with no injected dependencies, so the navigator is taken
            // from the application's service container.
            var viewModelNavigator = Imms.App.Services.GetRequiredService<IViewModelNavigator>();
            var parameter = new MessageViewModel.Parameter
            {
                MessageText = AppResources.ClearTextField,
                HasConfirmButton = true,
                ConfirmationButtonText = AppResources.Continue,
                DismissButtonText = AppResources.Cancel,
            };

            var result = await viewModelNavigator.Navigate<MessageViewModel, MessageViewModel.Parameter>(parameter, ct: ct);

            // Both a null and a false result count as a cancel and leave the value unchanged.
            if (await result.Result != true)
            {
                return;
            }

            customFieldItem.ClearValue();
        }
    }
}
