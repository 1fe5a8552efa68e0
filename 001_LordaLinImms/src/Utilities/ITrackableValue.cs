/*
 * Declares a value set through SetValue, with initialized, modified and notify-on-change flags.
 */
namespace LordaLin.Imms.Utilities
{
    public interface ITrackableValue
    {
        void SetValue(object newValue);
        bool IsInitialized { get; set; }
        bool IsModified { get; }
        bool NotifyOnChange { get; }
    }
}
