// Stand-in for Telerik's TextChangeReason: why a RadAutoSuggestBox's text changed.

namespace Telerik.Windows.Controls.AutoSuggestBox;

public enum TextChangeReason
{
    UserInput,
    ProgrammaticChange,
    SuggestionChosen,
}
