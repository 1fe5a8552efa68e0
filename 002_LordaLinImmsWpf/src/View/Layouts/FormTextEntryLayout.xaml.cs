/*
 * Code-behind for a labelled text entry control. The constructor loads its markup, and the class
 * adds four dependency properties: a name, a value, and a barcode-scan command with its parameter.
 * Callers set or bind these properties. Nothing in this class reads them; they only hold state for
 * whatever binds to them.
 */
using System.Windows;
using System.Windows.Input;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class FormTextEntryLayout
{
    public FormTextEntryLayout()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered with an empty-string default, so an unset name reads as "" rather than null.
    /// EntryValue below uses the same default.
    /// </summary>
    public static readonly DependencyProperty EntryNameProperty = 
        DependencyProperty.Register(nameof(EntryName), 
            typeof(string), typeof(FormTextEntryLayout), new PropertyMetadata(string.Empty));

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }
    
    public static readonly DependencyProperty EntryValueProperty = 
        DependencyProperty.Register(nameof(EntryValue), 
            typeof(string), typeof(FormTextEntryLayout), new PropertyMetadata(string.Empty));

    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    /// <summary>
    /// There is no metadata here, so the parameter defaults to null. ScanBarcodeCommand below also
    /// has none and stays null until a caller sets it.
    /// </summary>
    public static readonly DependencyProperty ScanBarcodeCommandParameterProperty = 
        DependencyProperty.Register(nameof(ScanBarcodeCommandParameter), 
            typeof(object), typeof(FormTextEntryLayout));
    
    public object ScanBarcodeCommandParameter
    {
        get => GetValue(ScanBarcodeCommandParameterProperty);
        set => SetValue(ScanBarcodeCommandParameterProperty, value);
    }
    
    public static readonly DependencyProperty ScanBarcodeCommandProperty = 
        DependencyProperty.Register(nameof(ScanBarcodeCommand), 
            typeof(ICommand), typeof(FormTextEntryLayout));
    
    public ICommand ScanBarcodeCommand
    {
        get => (ICommand)GetValue(ScanBarcodeCommandProperty);
        set => SetValue(ScanBarcodeCommandProperty, value);
    }
}
