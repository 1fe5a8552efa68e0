/*
 * Asks the user to confirm, given a title, a message and two button labels, and returns the choice
 * as a bool; by default the confirm button is styled destructive and is not the preferred action.
 */
using LordaLin.Imms.Views;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IConfirmationPresenter
    {
        Task<bool> Confirm(string title, string messageText, string confirmText, string cancelText, bool isConfirmButtonDestructiveStyle = true, bool isConfirmButtonPreferredAction = false, IViewPresenterOptions options = null,  CancellationToken ct = default);
    }
}
