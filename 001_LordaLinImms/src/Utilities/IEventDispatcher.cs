/*
 * EventBus schedules main-thread handler deliveries here; Post's task awaits them.
 */
namespace LordaLin.Imms.Utilities;

public interface IEventDispatcher
{
    void Schedule(Action action);
}
