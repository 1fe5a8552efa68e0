/*
 * Declares a key-value settings store identified by a Guid and linked to its factory. It offers
 * typed get with a fallback, set, single and bulk removal and clearing, and raises property
 * changing and changed notifications.
 */
using System.ComponentModel;

namespace LordaLin.Imms.Utilities
{
    public interface ISettingStore : INotifyPropertyChanging, INotifyPropertyChanged
    {
        Guid Id { get; }
        ISettingStoreFactory Factory { get; }

        bool ContainsKey(string key);
        T? Get<T>(string key, T? @default = default);
        void Set<T>(string key, T value);
        void Remove(string key);
        void Remove(IEnumerable<string> keys);
        void Clear();
    }
}
