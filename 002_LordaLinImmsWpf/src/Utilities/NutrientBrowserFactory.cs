using System;
using System.Windows;
using System.Windows.Media;
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Maui.ApplicationModel;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// Creates a ChromiumWebBrowser for Nutrient pages. The browser's background colour matches
/// the current theme to avoid a white flash while the page loads, and the current theme is
/// appended to the address as a query parameter so the page can apply it at load time.
/// </summary>
public static class NutrientBrowserFactory
{
    public static ChromiumWebBrowser Create(string address)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(address);

        bool dark = WpfThemeManager.CurrentTheme == AppTheme.Dark;
        string theme = dark ? "dark" : "light";
        // Keeps any existing query string intact. For example, "page?id=3" becomes
        // "page?id=3&theme=dark".
        char separator = address.Contains('?') ? '&' : '?';

        // Prefer the PageBackgroundColor resource; fall back to the literal dark/white
        // if the resource is missing.
        Color fallbackColor = dark ? Color.FromRgb(30, 30, 30) : Colors.White;
        Color color = Application.Current?.TryFindResource("PageBackgroundColor") is Color resolved
            ? resolved
            : fallbackColor;

        ChromiumWebBrowser browser = new()
        {
            BrowserSettings = new BrowserSettings(false)
            {
                BackgroundColor = Cef.ColorSetARGB(color.A, color.R, color.G, color.B),
            },
            Address = $"{address}{separator}theme={theme}",
        };

        return browser;
    }
}
