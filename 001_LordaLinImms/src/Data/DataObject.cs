using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Data
{
    /// <summary>
    /// Provides a base implementation of <see cref="INotifyPropertyChanging"/> and
    /// <see cref="INotifyPropertyChanged"/> for view-model and data-bound objects.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class eliminates the boilerplate event declarations and invocation code required by
    /// the INPC pattern. Derived classes use a single <see cref="SetProperty{T}"/> helper that
    /// performs the standard "if changed, raise PropertyChanging, assign, raise PropertyChanged"
    /// sequence.
    /// </para>
    /// <para>
    /// Example:
    /// </para>
    /// <code>
    /// public class Contact : DataObject
    /// {
    ///     private string name;
    ///
    ///     public string Name
    ///     {
    ///         get => name;
    ///         set => SetProperty(ref name, value);
    ///     }
    /// }
    /// </code>
    /// </remarks>
    public abstract class DataObject : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <inheritdoc/>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the backing field to <paramref name="value"/> and raises
        /// <see cref="PropertyChanging"/> and <see cref="PropertyChanged"/> with
        /// <paramref name="propertyName"/> when the value differs from the current one.
        /// </summary>
        /// <remarks>
        /// If the new value is equal to the existing value (as determined by
        /// <see cref="object.Equals(object, object)"/>), no events are raised and the field
        /// is not modified.
        /// </remarks>
        /// <typeparam name="T">The property type.</typeparam>
        /// <param name="field">Reference to the backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">
        /// Name of the property. Automatically supplied by the compiler via
        /// <see cref="CallerMemberNameAttribute"/> if not specified explicitly.
        /// </param>
        /// <returns>True when the value changed and the notifications were raised.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Equal values return early, so handlers never see a no-op change.
            if (Equals(field, value)) return false;

            // Changing is raised before assignment so handlers can still read the old value.
            RaisePropertyChanging(propertyName);
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>Raises <see cref="PropertyChanging"/> for <paramref name="propertyName"/>.</summary>
        /// <param name="propertyName">
        /// Name of the property whose value is about to change. Automatically supplied by the
        /// compiler via <see cref="CallerMemberNameAttribute"/> if not specified explicitly.
        /// </param>
        protected void RaisePropertyChanging([CallerMemberName] string propertyName = "")
        {
            // With no subscribers nothing is allocated or raised.
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>Raises <see cref="PropertyChanged"/> for <paramref name="propertyName"/>.</summary>
        /// <param name="propertyName">
        /// Name of the property whose value has changed. Automatically supplied by the
        /// compiler via <see cref="CallerMemberNameAttribute"/> if not specified explicitly.
        /// </param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers nothing is allocated or raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
