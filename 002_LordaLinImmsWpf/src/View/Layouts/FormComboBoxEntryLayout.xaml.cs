/*
 * Declares a labelled combo-box form row as dependency properties: a name, a value string and the
 * list of string choices, with no logic beyond loading its markup.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for FormComboBoxEntryLayout.xaml
/// </summary>
public partial class FormComboBoxEntryLayout : UserControl
{
    public static readonly DependencyProperty EntryNameProperty = DependencyProperty.Register(nameof(EntryName), typeof(string), typeof(FormComboBoxEntryLayout), new PropertyMetadata(string.Empty));
    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }


    /// <summary>
    /// Unlike the name, no default is registered here, so the value starts as null.
    /// </summary>
    public static readonly DependencyProperty EntryValueProperty = DependencyProperty.Register(nameof(EntryValue), typeof(string), typeof(FormComboBoxEntryLayout));
    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    /// <summary>
    /// Typed as IEnumerable&lt;string&gt;, so SetValue rejects a sequence of any other element
    /// type, such as a List&lt;object&gt;.
    /// </summary>
    public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(nameof(ItemSource), typeof(IEnumerable<string>), typeof(FormComboBoxEntryLayout));
    public IEnumerable<string> ItemSource
    {
        get => (IEnumerable<string>)GetValue(ItemSourceProperty);
        set => SetValue(ItemSourceProperty, value);
    }


    public FormComboBoxEntryLayout()
    {
        InitializeComponent();
    }
}
