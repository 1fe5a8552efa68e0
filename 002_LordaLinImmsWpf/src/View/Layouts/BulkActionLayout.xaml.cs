/*
 * Code-behind for a clickable bulk-action entry. It exposes a name, a value, their brushes, a form
 * type and a command as dependency properties for its XAML to bind to. Click subscriptions are
 * passed straight to the inner LayoutRoot element. The constructor ties Color to a theme resource,
 * so the brush follows resource changes until a consumer sets Color itself.
 */
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Wpf.Utilities;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class BulkActionLayout
{
    #region Public Dependency Properties

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }

    public SolidColorBrush EntryNameColor
    {
        get => (SolidColorBrush)GetValue(EntryNameColorProperty);
        set => SetValue(EntryNameColorProperty, value);
    }

    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    public SolidColorBrush Color
    {
        get => (SolidColorBrush)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    #endregion

    #region Public Dependency Properties

    public WorkFormType FormType
    {
        get => (WorkFormType)GetValue(FormTypeProperty);
        set => SetValue(FormTypeProperty, value);
    }

    #endregion

    #region Public Events

    /// <summary>
    /// Handlers are added to and removed from LayoutRoot's own Click event, so under WPF routing
    /// their sender is that inner element, not this layout.
    /// </summary>
    public event RoutedEventHandler Click
    {
        add => LayoutRoot.Click += value;
        remove => LayoutRoot.Click -= value;
    }

    #endregion

    #region Public Constructor Methods

    public BulkActionLayout()
    {
        InitializeComponent();

        // This is a dynamic resource reference, not a fixed brush. Color is registered with no
        // default, so without this line it would be null; with it, the brush updates whenever the
        // LabelPrimary resource is replaced. A Color value set later by a consumer overrides the
        // reference.
        SetResourceReference(ColorProperty, "LabelPrimary");
    }

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty EntryNameProperty =
        DependencyProperty.Register(
            nameof(EntryName), typeof(string), typeof(BulkActionLayout),
            new PropertyMetadata(string.Empty));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty EntryNameColorProperty =
        DependencyProperty.Register(
            nameof(EntryNameColor), typeof(SolidColorBrush), typeof(BulkActionLayout),
            new PropertyMetadata(new SolidColorBrush(Colors.Black)));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty EntryValueProperty =
        DependencyProperty.Register(
            nameof(EntryValue), typeof(string), typeof(BulkActionLayout),
            new PropertyMetadata(string.Empty));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register(
            nameof(Color), typeof(SolidColorBrush), typeof(BulkActionLayout));

    #endregion

    #region Public Static Fields

    public static readonly DependencyProperty FormTypeProperty =
        DependencyProperty.Register(
            nameof(FormType), typeof(WorkFormType), typeof(BulkActionLayout),
            new PropertyMetadata(WorkFormType.None));

    #endregion

    #region Public Dependency Properties

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    #endregion

    #region Public Static Fields

    /// <summary>
    /// Registered without metadata, so ClickCommand is null until it is bound or set.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty =
        DependencyProperty.Register(
            nameof(ClickCommand),
            typeof(ICommand),
            typeof(BulkActionLayout));

    #endregion
}
