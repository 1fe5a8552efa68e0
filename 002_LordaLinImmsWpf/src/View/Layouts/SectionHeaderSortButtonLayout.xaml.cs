/*
 * A section header with a sort button. It shows bindable header text and a sort direction, and
 * runs ClickCommand when the button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class SectionHeaderSortButtonLayout : UserControl
{
    public static readonly DependencyProperty HeaderTextProperty =
        DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(SectionHeaderSortButtonLayout));

    public static readonly DependencyProperty SortAscendingProperty =
        DependencyProperty.Register(nameof(SortAscending), typeof(bool), typeof(SectionHeaderSortButtonLayout));

    public SectionHeaderSortButtonLayout()
    {
        InitializeComponent();
        HeaderTextBlock.DataContext = this;
    }

    /// <summary>
    /// ClickCommand is a plain property, not a dependency property, so it cannot be the target of a
    /// binding. It must be assigned from code.
    /// </summary>
    public ICommand ClickCommand { get; set; }

    public string HeaderText
    {
        get => (string)GetValue(HeaderTextProperty);
        set => SetValue(HeaderTextProperty, value);
    }

    /// <summary>
    /// SortAscending has no registered default, so it starts as false.
    /// </summary>
    public bool SortAscending
    {
        get => (bool)GetValue(SortAscendingProperty);
        set => SetValue(SortAscendingProperty, value);
    }

    public void SetHeader(string headerText) => HeaderText = headerText;

    /// <summary>
    /// The command is run with a null parameter, and nothing happens when ClickCommand is unset.
    /// </summary>
    private void ActionButton_OnClick(object sender, RoutedEventArgs e) => ClickCommand?.InvokeCommand(null);
}
