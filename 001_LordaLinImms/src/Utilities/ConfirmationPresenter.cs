/*
 * Asks a user to confirm an action by showing a message with confirm and cancel buttons through
 * the injected message presenter, and reduces the outcome to a bool.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace LordaLin.Imms.Utilities
{
    public sealed class ConfirmationPresenter : IConfirmationPresenter
    {
        private readonly IMessagePresenter messagePresenter;

        public ConfirmationPresenter(IMessagePresenter messagePresenter)
        {
            ArgumentNullException.ThrowIfNull(messagePresenter);
            this.messagePresenter = messagePresenter;
        }

        public async Task<bool> Confirm(
            string title,
            string messageText,
            string confirmText,
            string cancelText,
            bool isConfirmButtonDestructiveStyle = true,
            bool isConfirmButtonPreferredAction = false,
            IViewPresenterOptions? options = null,
            CancellationToken ct = default)
        {
            // False when Present returns something other than a MessageViewModel, including null.
            // In that case Result is never awaited. Otherwise the answer is whatever the message's
            // Result task yields.
            return await messagePresenter.Present(
                    title,
                    messageText,
                    hasConfirmButton: true,
                    confirmText,
                    cancelText,
                    isConfirmButtonDestructiveStyle,
                    isConfirmButtonPreferredAction,
                    options,
                    ct)
                is MessageViewModel message && await message.Result;
        }
    }
}
