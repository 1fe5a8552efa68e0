/*
 * Code-behind for a banner that shows a glyph and text and runs a command when clicked. It only
 * declares these three as dependency properties for its XAML to bind to.
 */
using System.Windows;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class ClickableLinkBannerLayout
{
    #region Public Dependency Properties

    /// <summary>
    /// Null by default, as are Glyph and Text. The properties are typed nullable to match the null
    /// metadata defaults below.
    /// </summary>
    public ICommand? ClickCommand
    {
        get => (ICommand?)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public string? Glyph
    {
        get => (string?)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string? Text
    {
        get => (string?)GetValue(TextProperty);

        set => SetValue(
            TextProperty,
            value);
    }

    #endregion

    #region Public Static Fields

    /// <summary>
    /// Registered as ICommand. The null default leaves the banner with no command until one is
    /// bound.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(
            nameof(ClickCommand), typeof(ICommand), typeof(ClickableLinkBannerLayout),
            new PropertyMetadata(null));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty GlyphProperty =
        DependencyProperty.Register(
            nameof(Glyph),
            typeof(string),
            typeof(ClickableLinkBannerLayout),
            new PropertyMetadata(null));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(ClickableLinkBannerLayout),
            new PropertyMetadata(null));

    #endregion

    #region Public Constructor Methods

    public ClickableLinkBannerLayout()
    {
        InitializeComponent();
    }

    #endregion
}
