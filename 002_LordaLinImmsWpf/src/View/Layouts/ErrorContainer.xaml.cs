/*
 * Keeps an observable list of error strings. Refresh replaces the list by clearing it first and
 * then adding the given errors.
 */
using System.Collections.ObjectModel;


namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class ErrorContainer
{
    public ObservableCollection<string> Errors { get; } = [];

    public ErrorContainer()
        => InitializeComponent();

    public void Refresh(IEnumerable<string> errorsList)
    {
        Errors.Clear();

        Errors.AddRange(errorsList);
    }
}
