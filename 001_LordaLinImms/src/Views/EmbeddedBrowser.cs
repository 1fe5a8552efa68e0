using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Views;

/// <summary>
/// An in-app web page: OpenAsync keeps the address and opens it in the platform's in-app browser
/// (the Essentials browser in its system-preferred, in-app mode).
/// </summary>
public sealed class EmbeddedBrowser
{
	public string? Url { get; private set; }

	public Task OpenAsync(string url)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(url);
		Url = url;
		return App.Essentials.Get<IBrowser>().OpenAsync(url, BrowserLaunchMode.SystemPreferred);
	}
}
