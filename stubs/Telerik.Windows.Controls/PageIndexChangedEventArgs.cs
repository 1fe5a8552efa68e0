// Stand-in for Telerik's PageIndexChangedEventArgs: the pager's old and new page.

namespace Telerik.Windows.Controls;

public class PageIndexChangedEventArgs : EventArgs
{
    public PageIndexChangedEventArgs(int oldPageIndex, int newPageIndex)
    {
        OldPageIndex = oldPageIndex;
        NewPageIndex = newPageIndex;
    }

    public int OldPageIndex { get; }

    public int NewPageIndex { get; }
}
