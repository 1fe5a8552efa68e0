// Stand-in for Telerik's schedule DialogEventArgs: a dialog the schedule is about to show; Cancel stops it.

namespace Telerik.Windows.Controls;

public class DialogEventArgs : EventArgs
{
    public DialogEventArgs(object? dialogViewModel)
    {
        DialogViewModel = dialogViewModel;
    }

    public object? DialogViewModel { get; }

    public bool Cancel { get; set; }
}
