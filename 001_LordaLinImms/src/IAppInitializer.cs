namespace LordaLin.Imms;

/// <summary>
/// Interface for app initializers that run during app startup.
/// </summary>
public interface IAppInitializer
{
    /// <summary>
    /// Executes the initializer logic.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    Task Initialize(CancellationToken ct = default);
}
