using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SectionHeaderLayout
{
    /// <summary>
    /// This constructor skips the data-context line in the parameterless one, so the header text
    /// set here only shows if the markup binds it some other way.
    /// </summary>
    public SectionHeaderLayout(string headerText)
    {
        InitializeComponent();
        SetHeader(headerText);
    }

    public SectionHeaderLayout()
    {
        InitializeComponent();
        HeaderTextBlock.DataContext = this;
    }

    /// <summary>
    /// HeaderText has no default, so it stays null until it is set.
    /// </summary>
    public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(SectionHeaderLayout));

    public string HeaderText
    {
        get => (string)GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    public void SetHeader(string headerText) => HeaderText = headerText;
}
