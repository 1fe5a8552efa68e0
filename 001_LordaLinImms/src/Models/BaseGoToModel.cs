/*
 * Holds a reactive title and a mutable source list of device go-to items, and exposes that list as
 * a read-only observable view.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    public sealed partial class BaseGoToModel : ReactiveObject
    {
        [Reactive] private string title;
        public readonly SourceList<DeviceGoToItemModel> ItemsSource = new();
        
        public IObservableList<DeviceGoToItemModel> Items => ItemsSource.AsObservableList();

        public static BaseGoToModel Default = new();
    }
}
