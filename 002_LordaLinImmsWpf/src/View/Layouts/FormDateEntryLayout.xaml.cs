/*
 * Declares a date/time form row. Dependency properties carry the label, a nullable date value, the
 * input mode, a time interval, and the visibility and content of the delete and today buttons.
 * OnSelectionChanged turns a selection change into a call to the OnDateSelected callback with the
 * first newly added date, so code can react to a picked date without binding EntryValue.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormDateEntryLayout.xaml
/// </summary>
public partial class FormDateEntryLayout : UserControl
{
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormDateEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }


    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(DateTime?), typeof(FormDateEntryLayout));
    public DateTime? EntryValue
    {
        get => (DateTime?)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }


    /// <summary>
    /// Registered without a default, so this value type falls back to default(InputMode), the enum
    /// member whose value is zero.
    /// </summary>
    public static readonly DependencyProperty EntryInputModeProperty = DependencyProperty.Register(nameof(EntryInputMode), typeof(InputMode), typeof(FormDateEntryLayout));
    public InputMode EntryInputMode
    {
        get => (InputMode)GetValue(EntryInputModeProperty);
        set => SetValue(EntryInputModeProperty, value);
    }


    /// <summary>
    /// Defaults to one hour. The TimeSpan is created once, when the type initializes.
    /// </summary>
    public static readonly DependencyProperty EntryValueIntervalProperty = DependencyProperty.Register(nameof(EntryValueInterval), typeof(TimeSpan), typeof(FormDateEntryLayout), new PropertyMetadata(TimeSpan.FromMinutes(60)));
    public TimeSpan EntryValueInterval
    {
        get => (TimeSpan)GetValue(EntryValueIntervalProperty);
        set => SetValue(EntryValueIntervalProperty, value);
    }


    public static readonly DependencyProperty DeleteButtonVisibilityProperty = DependencyProperty.Register(nameof(DeleteButtonVisibility), typeof(Visibility), typeof(FormDateEntryLayout), new PropertyMetadata(Visibility.Collapsed));
    public Visibility DeleteButtonVisibility
    {
        get => (Visibility)GetValue(DeleteButtonVisibilityProperty);
        set => SetValue(DeleteButtonVisibilityProperty, value);
    }

    public static readonly DependencyProperty DeleteCommandProperty = DependencyProperty.Register(nameof(DeleteCommand), typeof(ICommand), typeof(FormDateEntryLayout));
    public ICommand DeleteCommand
    {
        get => (ICommand)GetValue(DeleteCommandProperty);
        set => SetValue(DeleteCommandProperty, value);
    }


    public static readonly DependencyProperty TodayButtonVisibilityProperty = DependencyProperty.Register(nameof(TodayButtonVisibility), typeof(Visibility), typeof(FormDateEntryLayout), new PropertyMetadata(Visibility.Visible));
    public Visibility TodayButtonVisibility
    {
        get => (Visibility)GetValue(TodayButtonVisibilityProperty);
        set => SetValue(TodayButtonVisibilityProperty, value);
    }

    /// <summary>
    /// The default text is read from AppResources once, when the static field initializes, so a
    /// later change of resource culture does not alter it for instances that never set the
    /// property.
    /// </summary>
    public static readonly DependencyProperty TodayButtonContentProperty = DependencyProperty.Register(nameof(TodayButtonContent), typeof(string), typeof(FormDateEntryLayout), new PropertyMetadata(AppResources.SetCurrentDateTime));
    public string TodayButtonContent
    {
        get => (string)GetValue(TodayButtonContentProperty);
        set => SetValue(TodayButtonContentProperty, value);
    }
    
    
    /// <summary>
    /// A plain CLR property, not a dependency property, so it cannot be the target of a binding and
    /// must be assigned from code. It is null until set.
    /// </summary>
    public Action<DateTime> OnDateSelected { get; set; }


    public FormDateEntryLayout()
    {
        InitializeComponent();
    }

    /// <summary>
    /// OfType&lt;DateTime?&gt; keeps only boxed DateTime values and drops nulls and other types,
    /// and FirstOrDefault yields null when nothing qualifies. When the selection is cleared,
    /// AddedItems is empty and no callback runs. When two dates are added, only the first reaches
    /// OnDateSelected.
    /// </summary>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var newDate = e.AddedItems.OfType<DateTime?>().FirstOrDefault();
        if (newDate != null)
        {
            OnDateSelected?.Invoke((DateTime)newDate);
        }
    }
}
