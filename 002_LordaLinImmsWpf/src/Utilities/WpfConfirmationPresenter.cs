using System.Windows;
using System.Windows.Threading;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Provides a confirmation dialog implementation using WPF MessageBox, allowing users to confirm actions with optional
/// customization of dialog appearance and button text.
/// </summary>
/// <remarks>WpfConfirmationPresenter is intended for use in WPF applications where a modal confirmation dialog
/// is required. The dialog will be displayed on the application's main UI thread, ensuring it behaves as expected in
/// desktop environments. The class is stateless and thread-safe for invocation from the UI thread. This class is
/// designed for desktop applications using WPF with LordaLin.Imms.</remarks>
public sealed class WpfConfirmationPresenter : IConfirmationPresenter
{
    public async Task<bool> Confirm(
        string? title,
        string messageText,
        string confirmText,
        string cancelText,
        bool isConfirmButtonDestructiveStyle = true,
        bool isConfirmButtonPreferredAction = false,
        IViewPresenterOptions? options = null,
        CancellationToken ct = default)
    {
        // A blank message is rejected too, though the exception type names only null.
        if (string.IsNullOrWhiteSpace(messageText))
        {
            throw new ArgumentNullException(nameof(messageText));
        }

        // With no running application there is no UI thread to show the dialog on, so the answer
        // is "not confirmed".
        Dispatcher? dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return false;
        }

        // The button texts and preferred-action flag are not used; the box always shows the system
        // Yes and No buttons.
        bool result = await dispatcher.InvokeAsync(() => MessageBox.Show(
                         messageText,
                         title ?? string.Empty,
                         MessageBoxButton.YesNo,
                         isConfirmButtonDestructiveStyle ? MessageBoxImage.Warning : MessageBoxImage.Question))
                == MessageBoxResult.Yes;

        return result;
    }
}
