/*
 * Shows a URL or email custom field value as a clickable item. ClickCommand runs OnItemClick,
 * which checks the attribute's datatype: a URL opens through a confirming browser helper, and an
 * email address opens the mail client through a confirming helper. Both helpers use the message
 * presenter, and the email one also uses the navigator, taken from the file manager. Any other
 * datatype does nothing.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using ReactiveUI;
using System;

namespace LordaLin.Imms.Wpf.View.Layouts
{
    public class CustomFieldValueHyperlinkItem : CustomFieldValueItem
    {
        /// <summary>
        /// Used only for its MessagePresenter and Navigator.
        /// </summary>
        private readonly ICustomFieldFileManager customFieldFileManager;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ClickCommand { get; }

        public CustomFieldValueHyperlinkItem(
            CustomFieldValue customFieldValue,
            bool isFirstCustomFieldValue,
            ICustomFieldFileManager customFieldFileManager) : base(customFieldValue, isFirstCustomFieldValue)
        {
            this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));

            ClickCommand = ReactiveCommand.Create(OnItemClick);
        }

        private void OnItemClick()
        {
            // A datatype other than Url or Email matches no case, so a click does nothing.
            switch (CustomFieldValue.Attribute.Datatype)
            {
                case EavDatatype.Url:
                    // The task is not awaited, so the click returns while the confirmation may
                    // still be open.
                    BrowserUtils.OpenBrowserConfirm(CustomFieldValue.StringValue(), customFieldFileManager.MessagePresenter).RunAndForget();
                    break;
                case EavDatatype.Email:
                    EmailUtils.OpenClientConfirmAsync(
                        customFieldFileManager.Navigator,
                        customFieldFileManager.MessagePresenter,
                        new EmailMessage(
                            null,
                            null,
                            [CustomFieldValue.StringValue()]
                        )).RunAndForget();
                    break;
            }
        }
    }
}
