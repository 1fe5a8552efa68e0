namespace LordaLin.Imms.Utilities;

/// <summary>
/// Collects edits of a source list and applies them all in one Edit when disposed, so
/// subscribers see a single change set.
/// </summary>
public sealed class DisposableTransactionalUpdater<T> : IDisposable
{
    private readonly SourceList<T> sourceList;
    private readonly List<Action<IExtendedList<T>>> edits = [];
    private bool disposed;

    public DisposableTransactionalUpdater(SourceList<T> sourceList)
    {
        this.sourceList = sourceList ?? throw new ArgumentNullException(nameof(sourceList));
    }

    public void Edit(Action<IExtendedList<T>> edit)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        edits.Add(edit);
    }

    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;
        if (edits.Count == 0)
            return;

        sourceList.Edit(list =>
        {
            foreach (var edit in edits)
                edit(list);
        });
    }
}
