/*
 * Opens web addresses in the device browser. Both public entry points silently drop blank or
 * invalid strings, add an https scheme when none is given, and hand off to one shared launcher.
 * The confirming variant first waits for the user's continue/cancel answer.
 */
using System.Text.RegularExpressions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Utilities;

public static class BrowserUtils
{
	public static async Task OpenBrowser(string uriString, BrowserLaunchOptions? options = null)
	{
		if (!IsValidUriString(uriString))
		{
			return;
		}

		uriString = TryPrependUrlScheme(uriString);

		await OpenBrowserInternal(uriString, options);
	}

	public static async Task OpenBrowserConfirm(string uriString, IMessagePresenter messagePresenter, IViewPresenterOptions? presenterOptions = null, BrowserLaunchOptions? launchOptions = null, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(messagePresenter);

		if (!IsValidUriString(uriString))
		{
			return;
		}

		uriString = TryPrependUrlScheme(uriString);

		// A null message means no prompt was shown, so nothing opens; the browser launches only
		// when the awaited result is true.
		MessageViewModel? warningMessage = await messagePresenter.PresentContinueCancel(AppResources.LeaveZenviVanConfirm, true, presenterOptions, ct);
		if (warningMessage is null)
		{
			return;
		}

		if (await warningMessage.Result)
		{
			await OpenBrowserInternal(uriString, launchOptions);
		}
	}

	public static bool IsValidUriString(string uriString) => !string.IsNullOrWhiteSpace(uriString)
		&& StringExtensions.IsValidUriString(uriString);

	public static string TryPrependUrlScheme(string uriString)
	{
		if (!string.IsNullOrWhiteSpace(uriString)
			&& !Regex.IsMatch(uriString, "^https?:\\/\\/", RegexOptions.IgnoreCase))
		{
			uriString = $"https://{uriString}";
		}

		return uriString;
	}

	/// <summary>
	/// With no options given, the link opens externally, and launch failures are reported as
	/// ignored exceptions, so callers never see them.
	/// </summary>
	private static async Task OpenBrowserInternal(string uriString, BrowserLaunchOptions? options = null)
	{
		options ??= new BrowserLaunchOptions
		{
			LaunchMode = BrowserLaunchMode.External,
		};

		try
		{
			await App.Essentials.Get<IBrowser>().OpenAsync(uriString, options);
		}
		catch (Exception ex)
		{
			ExceptionHandler.OnIgnoredException(ex);
		}
	}
}
