using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SectionHeaderLayout
{
    /// <summary>
    /// Sets the same data context as the parameterless constructor, so the header text given here
    /// shows through the markup's HeaderText binding.
    /// </summary>
    public SectionHeaderLayout(string headerText)
    {
        InitializeComponent();
        HeaderTextBlock.DataContext = this;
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
