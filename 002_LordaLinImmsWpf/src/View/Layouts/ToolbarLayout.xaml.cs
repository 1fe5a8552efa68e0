/*
 * Backs a toolbar control whose title, navigation buttons and action menu are configured through
 * dependency properties set or bound by the hosting view. RefreshCommand and nine of the Can flags
 * share one change callback, which recomputes the derived CanShowRefreshAction and HasActions
 * values so both stay consistent with the inputs. When the user picks an entry in ActionsListBox,
 * the constructor's subscription closes the ActionsButton popup, clears the selection and passes
 * the entry's Tag to PerformAction. PerformAction then runs the matching command, if one is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordaLin.Imms.Utilities;
using ReactiveMarbles.ObservableEvents;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class ToolbarLayout : UserControl
{
    public static readonly DependencyProperty GoBackCommandProperty = DependencyProperty.Register("GoBackCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    /// <summary>
    /// CanGoBack, CanHide, UseMiddleTitleTruncation and IsFavorite are registered without the
    /// visibility callback, so changing them never alters HasActions.
    /// </summary>
    public static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register("CanGoBack", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false));
    public static readonly DependencyProperty HideCommandProperty = DependencyProperty.Register("HideCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanHideProperty = DependencyProperty.Register("CanHide", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false));
    /// <summary>
    /// Registered without metadata, so Title defaults to null even though the property is declared
    /// as a non-nullable string.
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register("Title", typeof(string), typeof(ToolbarLayout));
    public static readonly DependencyProperty UseMiddleTitleTruncationProperty = DependencyProperty.Register("UseMiddleTitleTruncation",
        typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(false));
    /// <summary>
    /// Unlike the other commands, RefreshCommand has the visibility callback, because whether
    /// refresh can be shown depends on a command being present and not only on the CanRefresh flag.
    /// </summary>
    public static readonly DependencyProperty RefreshCommandProperty = DependencyProperty.Register("RefreshCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null, OnActionVisibilityPropertyChanged));

    /// <summary>
    /// CanRefresh defaults to true while every other Can flag defaults to false, so the refresh
    /// entry becomes visible as soon as a RefreshCommand is assigned, without also setting this
    /// flag.
    /// </summary>
    public static readonly DependencyProperty CanRefreshProperty = DependencyProperty.Register("CanRefresh",
        typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(true, OnActionVisibilityPropertyChanged));
    /// <summary>
    /// Derived output with no callback of its own; it is written only by UpdateActionVisibility
    /// through the private setter below.
    /// </summary>
    public static readonly DependencyProperty CanShowRefreshActionProperty = DependencyProperty.Register("CanShowRefreshAction",
        typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(false));
    /// <summary>
    /// Also derived; when every action input is at its default the callback never fires, and the
    /// false default already matches the computed value because RefreshCommand is null.
    /// </summary>
    public static readonly DependencyProperty HasActionsProperty = DependencyProperty.Register("HasActions",
        typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(false));
    public static readonly DependencyProperty CanEditProperty = DependencyProperty.Register("CanEdit", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty EditCommandProperty = DependencyProperty.Register("EditCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanConfirmProperty = DependencyProperty.Register("CanConfirm", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty ConfirmCommandProperty = DependencyProperty.Register("ConfirmCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanCreateAnotherProperty =
        DependencyProperty.Register("CanCreateAnother", typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty CreateAnotherCommandProperty =
        DependencyProperty.Register("CreateAnotherCommand", typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanShowIssueHistoryProperty = DependencyProperty.Register("CanShowIssueHistory",
        typeof(bool), typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty ShowIssueHistoryCommandProperty =
        DependencyProperty.Register("ShowIssueHistoryCommand", typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanShowPmHistoryProperty = DependencyProperty.Register("CanShowPmHistory", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty ShowPmHistoryCommandProperty = DependencyProperty.Register("ShowPmHistoryCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanAddToFavoritesProperty = DependencyProperty.Register("CanAddToFavorites", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty IsFavoriteProperty = DependencyProperty.Register("IsFavorite", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false));
    public static readonly DependencyProperty ToggleFavoriteCommandProperty = DependencyProperty.Register("ToggleFavoriteCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanEmailProperty = DependencyProperty.Register("CanEmail", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty EmailCommandProperty = DependencyProperty.Register("EmailCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));
    public static readonly DependencyProperty CanCopyLinkProperty = DependencyProperty.Register("CanCopyLink", typeof(bool),
        typeof(ToolbarLayout), new PropertyMetadata(false, OnActionVisibilityPropertyChanged));
    public static readonly DependencyProperty CopyLinkCommandProperty = DependencyProperty.Register("CopyLinkCommand",
        typeof(ICommand), typeof(ToolbarLayout), new PropertyMetadata(null));

    /// <summary>
    /// Command to execute when go back button is pressed.
    /// </summary>
    public ICommand? GoBackCommand
    {
        // GetValue returns null while no command has been set, and casting a null reference
        // succeeds, so the getter yields null rather than throwing.
        get => (ICommand)GetValue(GoBackCommandProperty);
        set => SetValue(GoBackCommandProperty, value);
    }

    /// <summary>
    /// Indicates whether the go back button should be shown.
    /// </summary>
    public bool CanGoBack
    {
        get => (bool)GetValue(CanGoBackProperty);
        set => SetValue(CanGoBackProperty, value);
    }

    /// <summary>
    /// Command to execute when hide button is pressed.
    /// </summary>
    public ICommand? HideCommand
    {
        get => (ICommand)GetValue(HideCommandProperty);
        set => SetValue(HideCommandProperty, value);
    }

    /// <summary>
    /// Indicates whether the hide button should be shown.
    /// </summary>
    public bool CanHide
    {
        get => (bool)GetValue(CanHideProperty);
        set => SetValue(CanHideProperty, value);
    }

    /// <summary>
    /// The title to display in the toolbar.
    /// </summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Whether to use middle truncation
    /// </summary>
    public bool UseMiddleTitleTruncation
    {
        get => (bool)GetValue(UseMiddleTitleTruncationProperty);
        set => SetValue(UseMiddleTitleTruncationProperty, value);
    }

    /// <summary>
    /// Command to execute when refresh action is triggered.
    /// </summary>
    public ICommand? RefreshCommand
    {
        get => (ICommand)GetValue(RefreshCommandProperty);
        set => SetValue(RefreshCommandProperty, value);
    }

    /// <summary>
    /// Whether the refresh action is available.
    /// </summary>
    public bool CanRefresh
    {
        get => (bool)GetValue(CanRefreshProperty);
        set => SetValue(CanRefreshProperty, value);
    }

    /// <summary>
    /// Whether the refresh action should be shown.
    /// </summary>
    public bool CanShowRefreshAction
    {
        get => (bool)GetValue(CanShowRefreshActionProperty);
        // The private setter keeps outside code from writing this value through the CLR property,
        // so it reflects RefreshCommand and CanRefresh as of the last callback.
        private set => SetValue(CanShowRefreshActionProperty, value);
    }

    /// <summary>
    /// Whether any actions are available.
    /// </summary>
    public bool HasActions
    {
        get => (bool)GetValue(HasActionsProperty);
        // Written only by UpdateActionVisibility, right after CanShowRefreshAction has been
        // updated.
        private set => SetValue(HasActionsProperty, value);
    }

    /// <summary>
    /// Whether the edit action is available.
    /// </summary>
    public bool CanEdit
    {
        get => (bool)GetValue(CanEditProperty);
        set => SetValue(CanEditProperty, value);
    }

    /// <summary>
    /// Command invoked when edit action is triggered.
    /// </summary>
    public ICommand? EditCommand
    {
        get => (ICommand)GetValue(EditCommandProperty);
        set => SetValue(EditCommandProperty, value);
    }

    /// <summary>
    /// Whether the confirm action is available.
    /// </summary>
    public bool CanConfirm
    {
        get => (bool)GetValue(CanConfirmProperty);
        set => SetValue(CanConfirmProperty, value);
    }

    /// <summary>
    /// Command invoked when confirm action is triggered.
    /// </summary>
    public ICommand? ConfirmCommand
    {
        get => (ICommand) GetValue(ConfirmCommandProperty);
        set => SetValue(ConfirmCommandProperty, value);
    }

    /// <summary>
    /// Whether the create action is available.
    /// </summary>
    public bool CanCreateAnother
    {
        get => (bool)GetValue(CanCreateAnotherProperty);
        set => SetValue(CanCreateAnotherProperty, value);
    }

    /// <summary>
    /// Command invoked when create action is triggered.
    /// </summary>
    public ICommand? CreateAnotherCommand
    {
        get => (ICommand) GetValue(CreateAnotherCommandProperty);
        set => SetValue(CreateAnotherCommandProperty, value);
    }

    /// <summary>
    /// Whether the issue history action is available.
    /// </summary>
    public bool CanShowIssueHistory
    {
        get => (bool)GetValue(CanShowIssueHistoryProperty);
        set => SetValue(CanShowIssueHistoryProperty, value);
    }

    /// <summary>
    /// Command invoked when issue history is triggered.
    /// </summary>
    public ICommand? ShowIssueHistoryCommand
    {
        get => (ICommand)GetValue(ShowIssueHistoryCommandProperty);
        set => SetValue(ShowIssueHistoryCommandProperty, value);
    }

    /// <summary>
    /// Whether the pm history action is available.
    /// </summary>
    public bool CanShowPmHistory
    {
        get => (bool)GetValue(CanShowPmHistoryProperty);
        set => SetValue(CanShowPmHistoryProperty, value);
    }

    /// <summary>
    /// Command invoked when pm history action is triggered.
    /// </summary>
    public ICommand? ShowPmHistoryCommand
    {
        get => (ICommand)GetValue(ShowPmHistoryCommandProperty);
        set => SetValue(ShowPmHistoryCommandProperty, value);
    }

    /// <summary>
    /// Whether the toggle favorite action is available.
    /// </summary>
    public bool CanAddToFavorites
    {
        get => (bool)GetValue(CanAddToFavoritesProperty);
        set => SetValue(CanAddToFavoritesProperty, value);
    }

    /// <summary>
    /// Indicates whether the view is a favorite.
    /// </summary>
    public bool IsFavorite
    {
        get => (bool)GetValue(IsFavoriteProperty);
        set => SetValue(IsFavoriteProperty, value);
    }

    /// <summary>
    /// Command invoked when toggle favorite action is triggered.
    /// </summary>
    public ICommand? ToggleFavoriteCommand
    {
        get => (ICommand) GetValue(ToggleFavoriteCommandProperty);
        set => SetValue(ToggleFavoriteCommandProperty, value);
    }

    /// <summary>
    /// Whether the email action is available.
    /// </summary>
    public bool CanEmail
    {
        get => (bool)GetValue(CanEmailProperty);
        set => SetValue(CanEmailProperty, value);
    }

    /// <summary>
    /// Command invoked when the email action is triggered.
    /// </summary>
    public ICommand? EmailCommand
    {
        get => (ICommand) GetValue(EmailCommandProperty);
        set => SetValue(EmailCommandProperty, value);
    }

    /// <summary>
    /// Whether the copy link action is available.
    /// </summary>
    public bool CanCopyLink
    {
        get => (bool)GetValue(CanCopyLinkProperty);
        set => SetValue(CanCopyLinkProperty, value);
    }

    /// <summary>
    /// Command invoked when the copy link action is triggered.
    /// </summary>
    public ICommand? CopyLinkCommand
    {
        get => (ICommand) GetValue(CopyLinkCommandProperty);
        set => SetValue(CopyLinkCommandProperty, value);
    }

    /// <summary>
    /// Wires the action list's selection to command execution, so the toolbar itself has no click
    /// handlers per action.
    /// </summary>
    public ToolbarLayout()
    {
        // Must run first, because ActionsListBox and ActionsButton are the named elements that
        // InitializeComponent creates from the markup, and the subscription below dereferences
        // both.
        InitializeComponent();
        new System.Reactive.Disposables.CompositeDisposable
        {
            // Events().SelectionChanged turns the list box's SelectionChanged event into an
            // observable, so each selection change reaches the lambda with its event args.
            ActionsListBox
                .Events().SelectionChanged
                .Subscribe(it =>
                {
                    // The popup is closed before the null check, so it also closes when a
                    // selection change adds no item.
                    ActionsButton.IsOpen = false;

                    // fetch the first selected item and exit if null
                    var item = it.AddedItems.OfType<ListBoxItem>().FirstOrDefault();
                    // Clearing IsSelected below raises SelectionChanged again, this time with no
                    // added items. That second pass only re-closes the popup and returns here, so
                    // the command runs once per pick.
                    if (item == null)
                    {
                        return;
                    }

                    // deselect the item
                    item.IsSelected = false;

                    // invoke the appropriate action
                    PerformAction((ToolbarAction)item.Tag);
                })
        };
    }

    /// <summary>
    /// Maps one ToolbarAction value to its command property. An action whose command is null does
    /// nothing, because of the null-conditional call.
    /// </summary>
    private void PerformAction(ToolbarAction action)
    {
        // The Tag cast in the caller throws before this point if an entry's Tag is not a
        // ToolbarAction. This switch handles only values of that type.
        switch (action)
        {
            // Whether refresh is offered is decided by CanShowRefreshAction, but the command is
            // still invoked here regardless of CanRefresh if a Refresh entry is selected.
            case ToolbarAction.Refresh:
                RefreshCommand?.InvokeCommand();
                break;
            case ToolbarAction.Edit:
                EditCommand?.InvokeCommand();
                break;
            case ToolbarAction.Confirm:
                ConfirmCommand?.InvokeCommand();
                break;
            case ToolbarAction.CreateAnother:
                CreateAnotherCommand?.InvokeCommand();
                break;
            case ToolbarAction.IssueHistory:
                ShowIssueHistoryCommand?.InvokeCommand();
                break;
            case ToolbarAction.PmHistory:
                ShowPmHistoryCommand?.InvokeCommand();
                break;
            case ToolbarAction.ToggleFavorite:
                ToggleFavoriteCommand?.InvokeCommand();
                break;
            case ToolbarAction.Email:
                EmailCommand?.InvokeCommand();
                break;
            case ToolbarAction.CopyLink:
                CopyLinkCommand?.InvokeCommand();
                break;
            default:
                // Reached by any ToolbarAction value without a case above, which surfaces as an
                // exception from the SelectionChanged subscription.
                throw new ArgumentOutOfRangeException(nameof(action), action, null);
        }
    }

    /// <summary>
    /// PropertyMetadata needs a static callback, so this one forwards to the instance whose
    /// property changed; the type check skips any other DependencyObject.
    /// </summary>
    private static void OnActionVisibilityPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
    {
        if (dependencyObject is ToolbarLayout toolbarLayout)
        {
            toolbarLayout.UpdateActionVisibility();
        }
    }

    /// <summary>
    /// Recomputes both derived properties from the current inputs on every change, rather than
    /// adjusting them incrementally, so the order in which inputs change does not matter.
    /// </summary>
    private void UpdateActionVisibility()
    {
        // Example: RefreshCommand set and CanRefresh true gives true; if CanRefresh is set to
        // false, or RefreshCommand is cleared to null, the result is false.
        CanShowRefreshAction = RefreshCommand != null && CanRefresh;
        // Reads CanShowRefreshAction just assigned above, so CanRefresh alone never counts: with
        // no RefreshCommand and only CanCopyLink true, HasActions is true, but with only
        // CanRefresh true it stays false.
        HasActions = CanShowRefreshAction || CanEdit || CanConfirm || CanCreateAnother || CanShowIssueHistory ||
                     CanShowPmHistory || CanAddToFavorites || CanEmail || CanCopyLink;
    }
}
