/*
 * Code-behind for a labelled time-span entry control. The constructor loads its markup, and the
 * class adds dependency properties for the label, a nullable time value, a delete command with its
 * visibility, and watermark content. Beyond storing these values the class has no logic.
 */
using System.Windows;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class FormTimeSpanEntryLayout
{
    public FormTimeSpanEntryLayout()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), 
        typeof(string), typeof(FormTimeSpanEntryLayout), new PropertyMetadata(string.Empty));

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }
    
    /// <summary>
    /// Registered without metadata, so the value defaults to null, which stands for "no time
    /// chosen". The getter's cast to TimeSpan? keeps that null intact.
    /// </summary>
    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), 
        typeof(TimeSpan?), typeof(FormTimeSpanEntryLayout));

    public TimeSpan? EntryValue
    {
        get => (TimeSpan?)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    /// <summary>
    /// Defaults to Collapsed, so the value stays Collapsed unless a caller sets Visible.
    /// </summary>
    public static readonly DependencyProperty DeleteButtonVisibilityProperty =
        DependencyProperty.Register(nameof(DeleteButtonVisibility),
            typeof(Visibility), typeof(FormTimeSpanEntryLayout), new PropertyMetadata(Visibility.Collapsed));

    public Visibility DeleteButtonVisibility
    {
        get => (Visibility)GetValue(DeleteButtonVisibilityProperty);
        set => SetValue(DeleteButtonVisibilityProperty, value);
    }
    
    public static readonly DependencyProperty DeleteCommandProperty =
        DependencyProperty.Register(nameof(DeleteCommand),
            typeof(ICommand), typeof(FormTimeSpanEntryLayout));

    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }

    /// <summary>
    /// The default is read from AppResources.SelectTimeSpan once, when the class's static fields
    /// initialize. Later changes to that value do not reach the default. That one object is shared
    /// by every instance that does not set its own content.
    /// </summary>
    public static readonly DependencyProperty TimeSpanWatermarkContentProperty = DependencyProperty.Register(
        nameof(TimeSpanWatermarkContent),
        typeof(object), typeof(FormTimeSpanEntryLayout),
        new PropertyMetadata(AppResources.SelectTimeSpan));

    public object TimeSpanWatermarkContent
    {
        get => GetValue(TimeSpanWatermarkContentProperty);
        set => SetValue(TimeSpanWatermarkContentProperty, value);
    }
}
