// Stand-in for Telerik's EventBindingCollection: hooks each added EventBinding's event on the owner element.
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace Telerik.Windows.Controls;

public class EventBindingCollection : Collection<EventBinding>
{
    private readonly DependencyObject owner;
    private readonly Dictionary<EventBinding, Delegate> handlers = new();

    internal EventBindingCollection(DependencyObject owner)
    {
        this.owner = owner;
    }

    protected override void InsertItem(int index, EventBinding item)
    {
        base.InsertItem(index, item);
        var info = item.EventName == null ? null : owner.GetType().GetEvent(item.EventName);
        if (info?.EventHandlerType == null)
            throw new ArgumentException($"{owner.GetType().Name} has no event {item.EventName}.");
        var relay = new Relay(item);
        var method = typeof(Relay).GetMethod(nameof(Relay.Invoke))!;
        var handler = Delegate.CreateDelegate(info.EventHandlerType, relay, method);
        info.AddEventHandler(owner, handler);
        handlers[item] = handler;
    }

    protected override void RemoveItem(int index)
    {
        var item = this[index];
        if (handlers.Remove(item, out var handler))
            owner.GetType().GetEvent(item.EventName!)!.RemoveEventHandler(owner, handler);
        base.RemoveItem(index);
    }

    private sealed class Relay
    {
        private readonly EventBinding binding;

        public Relay(EventBinding binding)
        {
            this.binding = binding;
        }

        public void Invoke(object sender, EventArgs e)
        {
            var parameter = binding.PassEventArgsToCommand ? e : binding.CommandParameter;
            if (binding.Command?.CanExecute(parameter) == true)
                binding.Command.Execute(parameter);
        }
    }
}
