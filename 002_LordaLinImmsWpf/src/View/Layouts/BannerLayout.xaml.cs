/*
 * Banner control whose glyph and text are dependency properties, so markup can bind or style them;
 * both default to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class BannerLayout : UserControl
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph),
        typeof(string),
        typeof(BannerLayout),
        new PropertyMetadata(null)
    );

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text),
        typeof(string),
        typeof(BannerLayout),
        new PropertyMetadata(null)
    );

    /// <summary>
    /// These wrappers should only call GetValue and SetValue, because bindings and markup set the
    /// property directly and skip them.
    /// </summary>
    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public BannerLayout()
    {
        InitializeComponent();
    }
}
