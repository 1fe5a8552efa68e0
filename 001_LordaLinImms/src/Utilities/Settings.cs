using System.ComponentModel;
using System.Runtime.CompilerServices;

using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Fundamental class for user settings.
/// </summary>
public abstract class Settings : ISettings {

    /// <inheritdoc/>
    public event PropertyChangingEventHandler? PropertyChanging;

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc/>
    public ISettingStore Store { get; }

    /// <param name="store">
    ///     The setting store.
    /// </param>
    protected Settings(ISettingStore store) {
        Store = store ?? throw new System.ArgumentNullException(nameof(store));
        // Store events are forwarded with the store as sender, not this settings object.
        store.PropertyChanging += (sender, args) => PropertyChanging?.Invoke(sender, args);
        store.PropertyChanged += (sender, args) => PropertyChanged?.Invoke(sender, args);
    }

    /// <summary>
    ///     Raises the <see cref="PropertyChanging"/> event.
    /// </summary>
    /// <param name="propertyName">
    ///     The property name.
    /// </param>
    protected void RaisePropertyChanging([CallerMemberName] string propertyName = "")
        => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

    /// <summary>
    ///     Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">
    ///     The property name.
    /// </param>
    protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
