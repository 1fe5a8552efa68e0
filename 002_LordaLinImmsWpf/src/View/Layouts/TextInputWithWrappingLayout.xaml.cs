/*
 * Code-behind for a wrapping text input with an optional suggestion popup. Each key press in the
 * field opens the popup and narrows its list to entries containing the typed text, ignoring case.
 * Picking an entry writes it into TextValue, and losing focus closes the popup. Dependency
 * properties let the parent bind the text, the suggestions, editability, the clear command, the
 * empty content text and a length limit.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.MaskedInput;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// Interaction logic for TextInputWithWrappingLayout.xaml
public partial class TextInputWithWrappingLayout
{
  /// <summary>
  /// IsEditable, IsClearButtonVisible and IsFocused default to true, so the input starts editable
  /// with its clear button on.
  /// </summary>
  public static readonly DependencyProperty IsEditableProperty =
    DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(true));

  public static readonly DependencyProperty IsClearButtonVisibleProperty =
    DependencyProperty.Register(nameof(IsClearButtonVisible),typeof(bool), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(true));

  public static readonly DependencyProperty ClearCommandProperty =
    DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(TextInputWithWrappingLayout));

  public static readonly DependencyProperty TextValueProperty =
    DependencyProperty.Register(nameof(TextValue), typeof(string), typeof(TextInputWithWrappingLayout));

  /// <summary>
  /// The default of int.MaxValue means there is effectively no limit until the parent sets one.
  /// </summary>
  public static readonly DependencyProperty MaxLengthProperty =
    DependencyProperty.Register(nameof(MaxLength), typeof(int), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(int.MaxValue));

  public static readonly DependencyProperty EmptyContentProperty =
    DependencyProperty.Register(nameof(EmptyContent), typeof(string), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty IsFocusedProperty =
    DependencyProperty.Register(nameof(IsFocused), typeof(bool), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(true));

  public static readonly DependencyProperty AutoCompleteItemSourceProperty =
    DependencyProperty.Register(nameof(AutoCompleteItemSource), typeof(IEnumerable), typeof(TextInputWithWrappingLayout),
      new PropertyMetadata(null));

  public bool IsEditable
  {
    get => (bool)GetValue(IsEditableProperty);
    set => SetValue(IsEditableProperty, value);
  }

  public ICommand ClearCommand
  {
    get => (ICommand)GetValue(ClearCommandProperty);
    set => SetValue(ClearCommandProperty, value);
  }

  public bool IsClearButtonVisible
  {
    get => (bool)GetValue(IsClearButtonVisibleProperty);
    set => SetValue(IsClearButtonVisibleProperty, value);
  }

  public string TextValue
  {
    get => (string)GetValue(TextValueProperty);
    set => SetValue(TextValueProperty, value);
  }

  public int MaxLength
  {
    get => (int)GetValue(MaxLengthProperty);
    set => SetValue(MaxLengthProperty, value);
  }

  public string EmptyContent
  {
    get => (string)GetValue(EmptyContentProperty);
    set => SetValue(EmptyContentProperty, value);
  }

  /// <summary>
  /// This is a separate property that hides the inherited read-only IsFocused. It does not follow
  /// keyboard focus; it holds whatever the parent sets.
  /// </summary>
  public new bool IsFocused
  {
    get => (bool)GetValue(IsFocusedProperty);
    set => SetValue(IsFocusedProperty, value);
  }

  public IEnumerable AutoCompleteItemSource
  {
    get => (IEnumerable)GetValue(AutoCompleteItemSourceProperty);
    set => SetValue(AutoCompleteItemSourceProperty, value);
  }

  public TextInputWithWrappingLayout()
  {
    InitializeComponent();
  }

  public void SetMaxLength(int maxLength)
  {
    // A value of zero or below is ignored and the field keeps its current limit. The limit goes
    // straight to the input field and does not update the MaxLength property.
    if (maxLength > 0) TextInputField.SetMaxTextLength(maxLength);
  }

  private void TextInputField_KeyUp(object sender, KeyEventArgs e)
  {
    // Checks the unfiltered source. With no suggestions at all, typing never opens the popup, but
    // a filter that hides every entry still lets it open.
    if (!AutoCompleteList.Items.SourceCollection.Cast<object>().Any()) return;
    // Enter moves focus back to the field and leaves the popup and the filter as they are.
    if (e.Key == Key.Enter)
    {
      TextInputField.Focus();
      return;
    }

    ShowAutoCompletePopup();
    ApplyFilterIfNeeded();
  }

  private void ShowAutoCompletePopup()
  {
    // Clearing the selection first lets the same suggestion be picked again. The SelectionChanged
    // this raises finds no item and leaves TextValue alone.
    AutoCompleteList.SelectedValue = null;
    AutoCompletePopup.IsOpen = true;
    AutoCompletePopup.Visibility = Visibility.Visible;
  }

  private void ApplyFilterIfNeeded()
  {
    // Keeps only string items that contain the field text, comparing both after lowercasing. For
    // example, typing "ab" keeps "CAB" and "abc" but drops "xyz". An empty field lets every item
    // through.
    if (!string.IsNullOrEmpty(TextInputField.Text))
      AutoCompleteList.Items.Filter = item => item is string s &&
                                              s.ToLower().Contains(TextInputField.Text.ToLower());
    else
      AutoCompleteList.Items.Filter = _ => true;
  }

  private void TextInputField_LostFocus(object sender, RoutedEventArgs e)
  {
    AutoCompletePopup.IsOpen = false;
    AutoCompletePopup.Visibility = Visibility.Collapsed;
  }

  private void AutoCompleteList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // The null check skips the events raised when the selection is cleared. Otherwise the string
    // form of SelectedValue becomes the new TextValue.
    if (AutoCompleteList.SelectedItem != null) TextValue = AutoCompleteList.SelectedValue.ToString();
  }
}
