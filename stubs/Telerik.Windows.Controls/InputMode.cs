// Stand-in for Telerik's InputMode: which parts a RadDateTimePicker edits.

namespace Telerik.Windows.Controls;

public enum InputMode
{
    DatePicker,
    TimePicker,
    DateTimePicker,
}
