/*
 * Turns message requests into MessageViewModel.Parameter objects and hands them to the view-model
 * navigator, returning the MessageViewModel it produces. Both Present overloads reject a null,
 * empty or whitespace message and fill missing button captions from AppResources.
 * PresentContinueCancel calls the first overload with Continue and Cancel captions and shows a
 * confirm button by default.
 */
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// 消息演示器的实现。
    /// </summary>
    public sealed class MessagePresenter : IMessagePresenter
    {
        private readonly IViewModelNavigator navigator;

        /// <summary>
        /// 构造 <see cref="MessagePresenter"/> 类型的实例。
        /// </summary>
        public MessagePresenter(IViewModelNavigator navigator)
        {
            // The navigator is the only dependency, and a null one fails at construction.
            this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        }

        /// <summary>
        /// 演示自定义消息。
        /// </summary>
        public async Task<MessageViewModel> Present(string messageText, bool hasConfirmButton = false, string confirmationText = null, string dismissText = null, IViewPresenterOptions options = null, CancellationToken ct = default)
        {
            // Whitespace-only text also raises ArgumentNullException, not ArgumentException.
            if (string.IsNullOrWhiteSpace(messageText))
                throw new ArgumentNullException(nameof(messageText));

            // This overload sets no title and leaves both confirm-button style flags at the
            // Parameter's own defaults. The second overload, by contrast, defaults
            // isConfirmButtonDestructiveStyle to true.
            var p = new MessageViewModel.Parameter {
                MessageText = messageText,
                HasConfirmButton = hasConfirmButton,
                ConfirmationButtonText = confirmationText ?? AppResources.Confirm,
                DismissButtonText = dismissText ?? AppResources.Dismiss
            };

            // Options and the cancellation token pass through unchanged to the navigator.
            return await navigator.NavigateMessage(p, options, ct);
        }

        /// <summary>
        /// 演示自定义消息。
        /// </summary>
        public async Task<MessageViewModel> Present(string messageTitle, string messageText, bool hasConfirmButton = false, string confirmationText = null, string dismissText = null,
            bool isConfirmButtonDestructiveStyle = true, bool isConfirmButtonPreferredAction = false, IViewPresenterOptions options = null, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(messageText))
                throw new ArgumentNullException(nameof(messageText));

            // Passing null for confirmationText and dismissText gives the localized Confirm and
            // Dismiss captions.
            var p = new MessageViewModel.Parameter {
                MessageTitle = messageTitle,
                MessageText = messageText,
                HasConfirmButton = hasConfirmButton,
                ConfirmationButtonText = confirmationText ?? AppResources.Confirm,
                DismissButtonText = dismissText ?? AppResources.Dismiss,
                IsConfirmButtonDestructiveStyle = isConfirmButtonDestructiveStyle,
                IsConfirmButtonPreferredAction = isConfirmButtonPreferredAction
            };

            return await navigator.NavigateMessage(p, options, ct);
        }

        /// <summary>
        /// 演示继续或取消的消息。
        /// </summary>
        public Task<MessageViewModel> PresentContinueCancel(string messageText, bool hasConfirmButton = true, IViewPresenterOptions options = null, CancellationToken ct = default)
        {
            // hasConfirmButton defaults to true here but to false in Present.
            return Present(messageText, hasConfirmButton, AppResources.Continue, AppResources.Cancel, options, ct);
        }
    }
}
