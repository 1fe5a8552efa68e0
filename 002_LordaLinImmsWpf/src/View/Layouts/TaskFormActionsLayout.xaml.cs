/*
 * Code-behind for a task form's action bar. Its dependency properties let a parent view bind
 * commands, on/off flags, labels and saved-by details. Menu clicks are forwarded to whichever
 * command is bound. The two selection handlers clear their list after every pick and close the
 * save drop-down, so each list acts as a one-shot action menu. Changes to the open related cases
 * count restyle a badge in a property callback rather than through binding.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Utilities;
using Telerik.Windows.Controls;
using Badge = Telerik.Windows.Controls.Badge;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// Interaction logic for TaskFormActionsLayout.xaml
public partial class TaskFormActionsLayout
{
  public static readonly DependencyProperty CancelCommandProperty =
    DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty ShowCasesCommandProperty =
    DependencyProperty.Register(nameof(ShowCasesCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  /// <summary>
  /// Every boolean flag in this class defaults to false, so each one stays off until the parent
  /// binds or sets it to true.
  /// </summary>
  public static readonly DependencyProperty IsActionsVisibleProperty =
    DependencyProperty.Register(nameof(IsActionsVisible), typeof(bool), typeof(TaskFormActionsLayout), new PropertyMetadata(false));

  /// <summary>
  /// Command properties default to null. The click handlers below use a null-conditional call, so
  /// an unbound command makes its entry do nothing instead of throwing.
  /// </summary>
  public static readonly DependencyProperty CopyFromPreviousCommandProperty =
    DependencyProperty.Register(nameof(CopyFromPreviousCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  /// <summary>
  /// The string properties here default to an empty string rather than null.
  /// </summary>
  public static readonly DependencyProperty PreviousItemTitleProperty =
    DependencyProperty.Register(nameof(PreviousItemTitle), typeof(string), typeof(TaskFormActionsLayout),
      new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty ClearCommandProperty =
    DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty MenuResetCommandProperty =
    DependencyProperty.Register(nameof(MenuResetCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty IsNoProgressSectionVisibleProperty =
    DependencyProperty.Register(nameof(IsNoProgressSectionVisible), typeof(bool), typeof(TaskFormActionsLayout), new PropertyMetadata(false));

  public static readonly DependencyProperty IsPauseVisibleProperty =
    DependencyProperty.Register(nameof(IsPauseVisible), typeof(bool),
      typeof(TaskFormActionsLayout),
      new PropertyMetadata(false));

  public static readonly DependencyProperty PauseCommandProperty =
    DependencyProperty.Register(nameof(PauseCommand), typeof(ICommand),
      typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty IsUnableToPerformVisibleProperty =
    DependencyProperty.Register(nameof(IsUnableToPerformVisible), typeof(bool),
      typeof(TaskFormActionsLayout),
      new PropertyMetadata(false));

  public static readonly DependencyProperty UnableToPerformCommandProperty =
    DependencyProperty.Register(nameof(UnableToPerformCommand), typeof(ICommand),
      typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty UnableToPerformTextProperty =
    DependencyProperty.Register(nameof(UnableToPerformText), typeof(string),
      typeof(TaskFormActionsLayout), new PropertyMetadata(string.Empty));

  public static readonly DependencyProperty IsResetSectionVisibleProperty =
    DependencyProperty.Register(nameof(IsResetSectionVisible), typeof(bool), typeof(TaskFormActionsLayout), new PropertyMetadata(false));

  public static readonly DependencyProperty ResetCommandProperty = 
    DependencyProperty.Register(nameof(ResetCommand), typeof(ICommand), typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty IsInProgressSectionVisibleProperty =
    DependencyProperty.Register(nameof(IsInProgressSectionVisible), typeof(bool),
      typeof(TaskFormActionsLayout), new PropertyMetadata(false));

  public static readonly DependencyProperty IsResumeVisibleProperty =
    DependencyProperty.Register(nameof(IsResumeVisible), typeof(bool),
      typeof(TaskFormActionsLayout),
      new PropertyMetadata(false));

  public static readonly DependencyProperty ResumeCommandProperty =
    DependencyProperty.Register(nameof(ResumeCommand), typeof(ICommand),
      typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty IsInProgressVisibleProperty =
    DependencyProperty.Register(nameof(IsInProgressVisible), typeof(bool),
      typeof(TaskFormActionsLayout),
      new PropertyMetadata(false));

  public static readonly DependencyProperty InProgressCommandProperty =
    DependencyProperty.Register(nameof(InProgressCommand), typeof(ICommand),
      typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty CompleteCommandProperty =
    DependencyProperty.Register(nameof(CompleteCommand), typeof(ICommand),
      typeof(TaskFormActionsLayout));

  public static readonly DependencyProperty IsSaveVisibleProperty =
    DependencyProperty.Register(nameof(IsSaveVisible), typeof(bool),
      typeof(TaskFormActionsLayout),
      new PropertyMetadata(false));

  public static readonly DependencyProperty IsLastUpdateVisibleProperty =
    DependencyProperty.Register(nameof(IsLastUpdateVisible), typeof(bool), typeof(TaskFormActionsLayout), new PropertyMetadata(false));

  public static readonly DependencyProperty FormSavedUserProperty =
    DependencyProperty.Register(nameof(FormSavedUser), typeof(string), typeof(TaskFormActionsLayout), new PropertyMetadata(string.Empty));

  /// <summary>
  /// The date is kept as a string, so any formatting happens before it is set.
  /// </summary>
  public static readonly DependencyProperty FormSavedDateProperty =
    DependencyProperty.Register(nameof(FormSavedDate), typeof(string), typeof(TaskFormActionsLayout), new PropertyMetadata(string.Empty));

  /// <summary>
  /// WPF calls OpenRelatedCasesCountChanged only when the value actually changes. The default of 0
  /// alone never runs it, so the badge keeps its XAML look until a different count is set.
  /// </summary>
  public static readonly DependencyProperty OpenRelatedCasesCountProperty =
    DependencyProperty.Register(nameof(OpenRelatedCasesCount), typeof(int), typeof(TaskFormActionsLayout),
      new PropertyMetadata(0, OpenRelatedCasesCountChanged));

  public ICommand CancelCommand
  {
    get => (ICommand)GetValue(CancelCommandProperty);
    set => SetValue(CancelCommandProperty, value);
  }

  public ICommand ShowCasesCommand
  {
    get => (ICommand)GetValue(ShowCasesCommandProperty);
    set => SetValue(ShowCasesCommandProperty, value);
  }

  public bool IsActionsVisible
  {
    get => (bool)GetValue(IsActionsVisibleProperty);
    set => SetValue(IsActionsVisibleProperty, value);
  }

  public ICommand CopyFromPreviousCommand
  {
    get => (ICommand)GetValue(CopyFromPreviousCommandProperty);
    set => SetValue(CopyFromPreviousCommandProperty, value);
  }

  public string PreviousItemTitle
  {
    get => (string)GetValue(PreviousItemTitleProperty);
    set => SetValue(PreviousItemTitleProperty, value);
  }

  public ICommand ClearCommand
  {
    get => (ICommand)GetValue(ClearCommandProperty);
    set => SetValue(ClearCommandProperty, value);
  }

  public ICommand MenuResetCommand
  {
    get => (ICommand)GetValue(MenuResetCommandProperty);
    set => SetValue(MenuResetCommandProperty, value);
  }

  public bool IsNoProgressSectionVisible
  {
    get => (bool)GetValue(IsNoProgressSectionVisibleProperty);
    set => SetValue(IsNoProgressSectionVisibleProperty, value);
  }

  public bool IsPauseVisible
  {
    get => (bool)GetValue(IsPauseVisibleProperty);
    set => SetValue(IsPauseVisibleProperty, value);
  }

  public ICommand PauseCommand
  {
    get => (ICommand)GetValue(PauseCommandProperty);
    set => SetValue(PauseCommandProperty, value);
  }

  public bool IsUnableToPerformVisible
  {
    get => (bool)GetValue(IsUnableToPerformVisibleProperty);
    set => SetValue(IsUnableToPerformVisibleProperty, value);
  }

  public string UnableToPerformText
  {
    get => (string)GetValue(UnableToPerformTextProperty);
    set => SetValue(UnableToPerformTextProperty, value);
  }

  public ICommand UnableToPerformCommand
  {
    get => (ICommand)GetValue(UnableToPerformCommandProperty);
    set => SetValue(UnableToPerformCommandProperty, value);
  }

  public bool IsResetSectionVisible
  {
    get => (bool)GetValue(IsResetSectionVisibleProperty);
    set => SetValue(IsResetSectionVisibleProperty, value);
  }

  public ICommand ResetCommand
  {
    get => (ICommand)GetValue(ResetCommandProperty);
    set => SetValue(ResetCommandProperty, value);
  }

  public bool IsInProgressSectionVisible
  {
    get => (bool)GetValue(IsInProgressSectionVisibleProperty);
    set => SetValue(IsInProgressSectionVisibleProperty, value);
  }

  public bool IsResumeVisible
  {
    get => (bool)GetValue(IsResumeVisibleProperty);
    set => SetValue(IsResumeVisibleProperty, value);
  }

  public ICommand ResumeCommand
  {
    get => (ICommand)GetValue(ResumeCommandProperty);
    set => SetValue(ResumeCommandProperty, value);
  }

  public bool IsInProgressVisible
  {
    get => (bool)GetValue(IsInProgressVisibleProperty);
    set => SetValue(IsInProgressVisibleProperty, value);
  }

  public ICommand InProgressCommand
  {
    get => (ICommand)GetValue(InProgressCommandProperty);
    set => SetValue(InProgressCommandProperty, value);
  }

  public ICommand CompleteCommand
  {
    get => (ICommand)GetValue(CompleteCommandProperty);
    set => SetValue(CompleteCommandProperty, value);
  }

  public bool IsSaveVisible
  {
    get => (bool)GetValue(IsSaveVisibleProperty);
    set => SetValue(IsSaveVisibleProperty, value);
  }

  public bool IsLastUpdateVisible
  {
    get => (bool)GetValue(IsLastUpdateVisibleProperty);
    set => SetValue(IsLastUpdateVisibleProperty, value);
  }

  public string FormSavedUser
  {
    get => (string)GetValue(FormSavedUserProperty);
    set => SetValue(FormSavedUserProperty, value);
  }

  public string FormSavedDate
  {
    get => (string)GetValue(FormSavedDateProperty);
    set => SetValue(FormSavedDateProperty, value);
  }

  /// <summary>
  /// Setting this property from code or from a binding goes through the same change callback that
  /// restyles the badge.
  /// </summary>
  public int OpenRelatedCasesCount
  {
    get => (int)GetValue(OpenRelatedCasesCountProperty);
    set => SetValue(OpenRelatedCasesCountProperty, value);
  }

  public TaskFormActionsLayout()
  {
    // InitializeComponent loads the XAML and creates the named parts that the handlers use, such
    // as OpenCasesBadge, SaveListBox and SaveDropDownButton. The handlers must not run before it.
    InitializeComponent();
  }

  private static void OpenRelatedCasesCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
  {
    // The cast holds because the callback is attached only to a property registered on
    // TaskFormActionsLayout.
    var layout = (TaskFormActionsLayout)obj;
    var openCasesBadge = layout.OpenCasesBadge;
    var count = (int)e.NewValue;
    // Zero shows an Unread badge with no text. Any other value, including a negative one, takes
    // the Error branch. For example, setting 3 gives an Error badge showing 3, and a later change
    // back to 0 clears the text and returns the badge to Unread.
    if (count == 0)
    {
      openCasesBadge.BadgeType = Badge.BadgeType.Unread;
      openCasesBadge.Content = string.Empty;
    }
    else
    {
      openCasesBadge.BadgeType = Badge.BadgeType.Error;
      // Content takes the boxed int itself, not a string, so the badge's template decides how it
      // is displayed.
      openCasesBadge.Content = count;
    }
  }

  private void OnFormDataActionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // A ListBox raises SelectionChanged only when the selection changes, so clearing it lets the
    // same entry fire again on its next click. UnselectAll raises this handler once more with
    // nothing selected, which only repeats the unselect and the close.
    FormDataActionsListBox.UnselectAll();
    // Any pick from this list also closes the save drop-down.
    SaveDropDownButton.IsOpen = false;
  }

  private void OnSaveListSelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // Does the same reset as the form data list: the selection is emptied so each pick counts as
    // new, then the drop-down is closed.
    SaveListBox.UnselectAll();
    SaveDropDownButton.IsOpen = false;
  }

  private void OnCopyFromPreviousSelected(object sender, RoutedEventArgs e)
  {
    // Passes Unit.Default as the parameter, as every handler below does. When no command is bound,
    // the null-conditional call skips the invocation.
    CopyFromPreviousCommand?.InvokeCommand(Unit.Default);
  }

  private void OnClearSelected(object sender, RoutedEventArgs e)
  {
    ClearCommand?.InvokeCommand(Unit.Default);
  }

  private void OnUnableToPerformSelected(object sender, RoutedEventArgs e)
  {
    UnableToPerformCommand?.InvokeCommand(Unit.Default);
  }

  private void OnPauseSelected(object sender, RoutedEventArgs e)
  {
    PauseCommand?.InvokeCommand(Unit.Default);
  }

  private void OnResetSelected(object sender, RoutedEventArgs e)
  {
    ResetCommand?.InvokeCommand(Unit.Default);
  }

  private void OnResumeSelected(object sender, RoutedEventArgs e)
  {
    ResumeCommand?.InvokeCommand(Unit.Default);
  }

  private void OnInProgressSelected(object sender, RoutedEventArgs e)
  {
    InProgressCommand?.InvokeCommand(Unit.Default);
  }

  private void OnCompleteSelected(object sender, RoutedEventArgs e)
  {
    // Unlike Pause, Resume and In progress, Complete has no matching visibility flag in this
    // class.
    CompleteCommand?.InvokeCommand(Unit.Default);
  }
}
