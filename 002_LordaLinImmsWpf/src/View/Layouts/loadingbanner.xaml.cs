/*
 * User control with a bindable LoadingText dependency property that defaults to an empty string.
 */
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class LoadingBanner : UserControl
{
    public static readonly DependencyProperty LoadingTextProperty =
        DependencyProperty.Register("LoadingText", typeof(string), typeof(LoadingBanner), new PropertyMetadata(string.Empty));

    public LoadingBanner()
    {
        InitializeComponent();
    }

    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set => SetValue(LoadingTextProperty, value);
    }
}
