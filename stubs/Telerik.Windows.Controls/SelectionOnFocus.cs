// Stand-in for Telerik's SelectionOnFocus: what a text input selects when focused.

namespace Telerik.Windows.Controls;

public enum SelectionOnFocus
{
    Unchanged,
    SelectAll,
    CaretToBeginning,
    CaretToEnd,
    Default,
}
