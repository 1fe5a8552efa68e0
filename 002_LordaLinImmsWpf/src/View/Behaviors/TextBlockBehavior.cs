using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LordaLin.Imms.Wpf.View.Behaviors;

/// <summary>
/// A behavior that adds an attached property of type string to a TextBlock control
/// which contains a Text property, but also acts on text that is inclusive of supported tags. Currently those tags include
/// <br/>
/// &lt;b&gt; (Bold)
/// </summary>
public class TextBlockBehavior : DependencyObject
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextBlockBehavior), new UIPropertyMetadata(null, OnValueChanged));

    public static string GetText(TextBlock o) => (string)o.GetValue(TextProperty);
    public static void SetText(TextBlock o, string value) => o.SetValue(TextProperty, value);

    private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        var textBlock = (TextBlock)dependencyObject;
        string? text = e.NewValue?.ToString() ?? String.Empty;

        // Splitting on both tags makes every odd-indexed piece bold, so "a <b>b</b> c" gives
        // normal "a ", bold "b", normal " c"; a stray or unbalanced tag flips bold from that point
        // on.
        if (text.Contains("<b>"))
        {
            var tempStrings = text.Split(new[] { "<b>", "</b>" }, StringSplitOptions.None);
            var bold = false;

            // Inlines are rebuilt from scratch on every change, so runs from an earlier value
            // never linger.
            textBlock.Inlines.Clear();

            foreach (var str in tempStrings)
            {
                // Add a run to the existing list
                textBlock.Inlines.Add(bold == false ? new Run(str) : new Bold(new Run(str)));

                bold = !bold;
            }
        }
        else
        {
            // Plain text goes through Text, which also replaces any inlines left by an earlier
            // tagged value.
            textBlock.Text = text;
        }
    }
}
