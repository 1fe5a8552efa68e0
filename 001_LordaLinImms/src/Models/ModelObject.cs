/*
 * SetProperty compares old and new values with object.Equals and returns when they match.
 * Otherwise it raises PropertyChanging, writes the field, then raises PropertyChanged, naming the
 * calling property through CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Models
{
    /// <summary>
    /// Thin base for the application's plain <c>Model</c> classes. Supplies the
    /// standard INPC plumbing - <c>SetProperty</c> / <c>RaisePropertyChanging</c> /
    /// <c>RaisePropertyChanged</c>.
    /// </summary>
    public abstract class ModelObject : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public event PropertyChangingEventHandler? PropertyChanging;
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Two nulls count as equal, so setting a null field to null raises no events.
            if (Equals(field, value))
                return;

            // Raised before the write, so listeners can still read the old value.
            RaisePropertyChanging(propertyName);
            field = value;
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanging([CallerMemberName] string propertyName = "")
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
