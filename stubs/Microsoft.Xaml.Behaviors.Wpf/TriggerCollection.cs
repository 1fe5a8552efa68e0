// Stand-in for Microsoft.Xaml.Behaviors' TriggerCollection.
namespace Microsoft.Xaml.Behaviors;

public sealed class TriggerCollection : AttachableCollection<EventTrigger>
{
}
