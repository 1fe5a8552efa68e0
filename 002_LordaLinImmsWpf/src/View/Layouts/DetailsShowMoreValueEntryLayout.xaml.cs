/*
 * Code-behind for a clickable name-value entry control. It registers name, value, image, command
 * and copy-flag dependency properties, and routes Click subscriptions to LayoutRoot. The default
 * image is a gray glyph that is rendered once, when the type's static fields initialize.
 */
using System.Windows.Media;

using LordaLin.Imms.Wpf.Utilities;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class DetailsShowMoreValueEntryLayout
{
    public static readonly DependencyProperty EntryNameProperty =
        DependencyProperty.Register(
            nameof(EntryName),
            typeof(string),
            typeof(DetailsShowMoreValueEntryLayout),
            new PropertyMetadata(string.Empty));


    public static readonly DependencyProperty EntryValueProperty =
        DependencyProperty.Register(
            nameof(EntryValue),
            typeof(string),
            typeof(DetailsShowMoreValueEntryLayout),
            new PropertyMetadata(string.Empty));


    /// <summary>
    /// The default ImageSource is built once from a glyph that RadGlyphHelper looks up, rendered at
    /// size 14 in gray. Every instance that does not set its own image shares it. The ! only
    /// silences the nullable warning and adds no runtime check.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(DetailsShowMoreValueEntryLayout),
            new PropertyMetadata(RadGlyph.GetImageSource(RadGlyphHelper.GetGlyph("&#xe032;")!, 14D, Brushes.Gray)));


    /// <summary>
    /// With no default in the metadata, ClickCommand reads null until it is set, which matches its
    /// nullable property type.
    /// </summary>
    public static readonly DependencyProperty ClickCommandProperty =
       DependencyProperty.Register(
           nameof(ClickCommand),
           typeof(ICommand),
           typeof(DetailsShowMoreValueEntryLayout));


    /// <summary>
    /// UIPropertyMetadata gives this a default of true, so copying stays enabled unless it is
    /// turned off.
    /// </summary>
    public static readonly DependencyProperty CanCopyValueProperty =
        DependencyProperty.Register(
            nameof(CanCopyValue),
            typeof(bool),
            typeof(DetailsShowMoreValueEntryLayout),
            new UIPropertyMetadata(true));

    /// <summary>
    /// Subscriptions go directly to LayoutRoot's Click, so handlers receive LayoutRoot as the
    /// sender.
    /// </summary>
    public event RoutedEventHandler Click
    {
        add => LayoutRoot.Click += value;
        remove => LayoutRoot.Click -= value;
    }

    public string EntryName
    {
        get => (string)GetValue(EntryNameProperty);
        set => SetValue(EntryNameProperty, value);
    }

    public string EntryValue
    {
        get => (string)GetValue(EntryValueProperty);
        set => SetValue(EntryValueProperty, value);
    }

    public ImageSource? ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public ICommand? ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public bool CanCopyValue
    {
        get => (bool)GetValue(CanCopyValueProperty);
        set => SetValue(CanCopyValueProperty, value);
    }

    public DetailsShowMoreValueEntryLayout() => InitializeComponent();
}
