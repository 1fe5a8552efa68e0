/*
 * Numeric input with a popup of autocomplete suggestions. Typing opens the popup when there are
 * suggestions, losing focus closes it, and choosing a suggestion parses it into Value. Value,
 * Format, IsEditable and AutoCompleteItemSource are dependency properties, so they can be bound
 * from markup.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class NumericInputLayout
{
    public static readonly DependencyProperty IsEditableProperty =
        DependencyProperty.Register(
            "IsEditable",
            typeof(bool),
            typeof(NumericInputLayout),
            new PropertyMetadata(true));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            "Value",
            typeof(double?),
            typeof(NumericInputLayout),
            new PropertyMetadata(null));

    public static readonly DependencyProperty FormatProperty =
        DependencyProperty.Register(
            "Format",
            typeof(string),
            typeof(NumericInputLayout),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty AutoCompleteItemSourceProperty =
        DependencyProperty.Register(
            "AutoCompleteItemSource",
            typeof(IEnumerable),
            typeof(NumericInputLayout),
            new PropertyMetadata(null));

    public bool IsEditable
    {
        get => (bool)GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string Format
    {
        get => (string)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    public IEnumerable AutoCompleteItemSource
    {
        get => (IEnumerable)GetValue(AutoCompleteItemSourceProperty);
        set => SetValue(AutoCompleteItemSourceProperty, value);
    }

    public NumericInputLayout()
    {
        InitializeComponent();
    }

    private void InputField_KeyUp(object sender, KeyEventArgs e)
    {
        // With no suggestions the popup never opens, whatever key was pressed.
        if (AutoCompleteList.Items.IsEmpty)
        {
            return;
        }

        // Enter returns focus to the input field instead of reopening the popup.
        if (e.Key == Key.Enter)
        {
            InputField.Focus();
        }
        else
        {
            // Clearing the selection first lets the same suggestion be picked again; the
            // SelectionChanged this raises has a null item and leaves Value as it is.
            AutoCompleteList.SelectedValue = null;
            AutoCompletePopup.IsOpen = true;
            AutoCompletePopup.Visibility = Visibility.Visible;
        }
    }

    private void InputField_LostFocus(object sender, RoutedEventArgs e)
    {
        AutoCompletePopup.IsOpen = false;
        AutoCompletePopup.Visibility = Visibility.Collapsed;
    }

    private void AutoCompleteList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (AutoCompleteList.SelectedItem == null)
        {
            return;
        }

        // Parses the suggestion's text with the current culture: a suggestion "42" sets Value to
        // 42, while "n/a" fails to parse and sets Value to null.
        if (double.TryParse(AutoCompleteList.SelectedValue.ToString(), out var value))
        {
            Value = value;
        }
        else
        {
            Value = null;
        }
    }
}
