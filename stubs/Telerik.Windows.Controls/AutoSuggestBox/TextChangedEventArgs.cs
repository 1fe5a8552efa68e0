// Stand-in for Telerik's AutoSuggestBox TextChangedEventArgs: the text change and its reason.
using System.Windows;

namespace Telerik.Windows.Controls.AutoSuggestBox;

public class TextChangedEventArgs : RoutedEventArgs
{
    public TextChangedEventArgs(RoutedEvent routedEvent, object source, TextChangeReason reason)
        : base(routedEvent, source)
    {
        Reason = reason;
    }

    public TextChangeReason Reason { get; }
}
