namespace LordaLin.Imms.Data;

/// <summary>
/// Event arguments for data action execution events.
/// Contains information about the data action being executed.
/// </summary>
public class DataActionEventArgs : EventArgs
{
    /// <summary>
    /// Gets the data action being executed.
    /// </summary>
    public Delegate DataAction { get; }

    /// <summary>
    /// Gets the caller site (file path and line number) where the operation was called from.
    /// Null if file path or line number are not available.
    /// </summary>
    public string? CallSite { get; }

    /// <summary>
    /// Initializes a new instance of DataActionEventArgs.
    /// </summary>
    /// <param name="dataAction">The data action delegate.</param>
    /// <param name="filePath">The file path where the caller is located (optional).</param>
    /// <param name="lineNumber">The line number where the caller is located (optional).</param>
    public DataActionEventArgs(Delegate dataAction, string filePath = "", int lineNumber = 0)
    {
        // Throws when the action is null; an empty path or a line number of 0 or less only leaves
        // CallSite null.
        DataAction = dataAction ?? throw new ArgumentNullException(nameof(dataAction));

        // Both parts are required, e.g. "Sync.cs" and 42 give "Sync.cs:42"; a line number of 0
        // gives null.
        CallSite = !string.IsNullOrWhiteSpace(filePath) && lineNumber > 0
            ? $"{filePath}:{lineNumber}"
            : null;
    }
}

/// <summary>
/// Event arguments for data action starting event.
/// </summary>
public sealed class DataActionStartingEventArgs : DataActionEventArgs
{
    /// <summary>
    /// Initializes a new instance of DataActionStartingEventArgs.
    /// </summary>
    /// <param name="dataAction">The data action delegate.</param>
    /// <param name="filePath">The file path where the caller is located (optional).</param>
    /// <param name="lineNumber">The line number where the caller is located (optional).</param>
    public DataActionStartingEventArgs(Delegate dataAction, string filePath = "", int lineNumber = 0)
        : base(dataAction, filePath, lineNumber)
    {
    }
}

/// <summary>
/// Event arguments for data action finished event.
/// </summary>
public sealed class DataActionFinishedEventArgs : DataActionEventArgs
{
    /// <summary>
    /// Gets the result of executing the data action (boolean indicating success/failure).
    /// </summary>
    public object? Result { get; }

    /// <summary>
    /// Initializes a new instance of DataActionFinishedEventArgs.
    /// </summary>
    /// <param name="dataAction">The data action delegate.</param>
    /// <param name="result">The result of executing this data action.</param>
    /// <param name="filePath">The file path where the caller is located (optional).</param>
    /// <param name="lineNumber">The line number where the caller is located (optional).</param>
    public DataActionFinishedEventArgs(Delegate dataAction, object? result, string filePath = "", int lineNumber = 0)
        : base(dataAction, filePath, lineNumber)
    {
        // Stored as given; null is allowed.
        Result = result;
    }
}
