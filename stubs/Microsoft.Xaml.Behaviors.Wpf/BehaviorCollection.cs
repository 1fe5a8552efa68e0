// Stand-in for Microsoft.Xaml.Behaviors' BehaviorCollection.
namespace Microsoft.Xaml.Behaviors;

public sealed class BehaviorCollection : AttachableCollection<Behavior>
{
}
