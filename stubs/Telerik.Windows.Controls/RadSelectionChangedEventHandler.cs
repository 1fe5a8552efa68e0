// Stand-in for Telerik's RadSelectionChangedEventHandler.

namespace Telerik.Windows.Controls;

public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);
