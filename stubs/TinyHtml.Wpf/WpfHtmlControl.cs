// Stand-in for TinyHtml.Wpf's WpfHtmlControl: shows its Html in the served WebView2 browser control.
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;

namespace TinyHtml.Wpf;

public class WpfHtmlControl : ContentControl
{
    public static readonly DependencyProperty HtmlProperty =
        DependencyProperty.Register(nameof(Html), typeof(string), typeof(WpfHtmlControl), new PropertyMetadata(null, (d, _) => ((WpfHtmlControl)d).Show()));

    private readonly WebView2 webView = new();

    public WpfHtmlControl()
    {
        Content = webView;
        webView.CoreWebView2InitializationCompleted += (_, _) => Show();
        Loaded += async (_, _) => await webView.EnsureCoreWebView2Async();
    }

    public string? Html
    {
        get => (string?)GetValue(HtmlProperty);
        set => SetValue(HtmlProperty, value);
    }

    private void Show()
    {
        if (webView.CoreWebView2 != null)
            webView.NavigateToString(Html ?? "");
    }
}
