namespace LordaLin.Imms.Models;

/// <summary>
/// Marks a class as an event that is posted on the <see cref="Utilities.IEventBus"/>.
/// </summary>
public interface IAppEvent
{
}
