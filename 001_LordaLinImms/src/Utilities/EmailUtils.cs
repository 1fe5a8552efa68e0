/*
 * Opens the platform email composer, optionally prefilled with a message, either directly or only
 * after the user confirms a continue/cancel prompt. If the device does not support email, an error
 * message is shown and awaited. Any other exception is passed to ExceptionHandler and is not
 * rethrown to the caller.
 */
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using EmailMessage = Microsoft.Maui.ApplicationModel.Communication.EmailMessage;

namespace LordaLin.Imms.Utilities;

public static class EmailUtils
{
    public static async Task OpenClientAsync(IViewModelNavigator navigator,
        EmailMessage? email = null,
        IViewPresenterOptions? presenterOptions = null,
        CancellationToken ct = default)
    {
        await DoOpenClientAsync(navigator, email, presenterOptions, ct);
    }

    public static async Task OpenClientConfirmAsync(IViewModelNavigator navigator,
        IMessagePresenter messagePresenter,
        EmailMessage? email = null,
        IViewPresenterOptions? presenterOptions = null,
        CancellationToken ct = default)
    {
        // Only the navigator is checked; the message presenter is used as given.
        ArgumentNullException.ThrowIfNull(navigator);

        var messageVm =
            await messagePresenter.PresentContinueCancel(AppResources.LeaveZenviVanConfirm, true, presenterOptions, ct);
        // A null view model ends the call without opening the composer, the same as a cancel.
        if (messageVm == null)
            return;

        if (await messageVm.Result)
        {
            await DoOpenClientAsync(navigator, email, presenterOptions, ct);
        }
    }

    private static async Task DoOpenClientAsync(IViewModelNavigator navigator,
        EmailMessage? email = null,
        IViewPresenterOptions? presenterOptions = null,
        CancellationToken ct = default)
    {
        try
        {
            // The composer comes from the IEmail service in App.Essentials; a null email opens it
            // without any prefilled content.
            var task = App.Essentials.Get<IEmail>().ComposeAsync(email);
            await task;
        }
        catch (FeatureNotSupportedException ex)
        {
            ExceptionHandler.OnIgnoredException(ex);
            var messageVm =
                await navigator.NavigateMessage(AppResources.EmailIsNotSupported, options: presenterOptions, ct: ct);
            if (messageVm == null)
                return;

            // Awaiting the result keeps this method from returning until the user dismisses the
            // message.
            await messageVm.Result;
        }
        catch (Exception ex)
        {
            // Other failures are reported and swallowed, so callers never learn that the composer
            // failed to open.
            ExceptionHandler.OnIgnoredException(ex);
        }
    }
}
