/*
 * Holds a baseline and a current value for one tracked item and flags when they differ under a
 * comparer. Until IsInitialized is set, each new value replaces the baseline, and afterwards it is
 * only compared against it.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace LordaLin.Imms.Utilities
{
    public sealed class TrackableValue<T> : ITrackableValue
    {
        private T initialValue;
        private T currentValue;
        private readonly IEqualityComparer<T> comparer;

        public bool IsInitialized { get; set; }
        public bool IsModified { get; private set; }
        public bool NotifyOnChange { get; }

        public TrackableValue(
            object value,
            IEqualityComparer<T>? comparer = null,
            bool notifyOnChange = true)
        {
            this.comparer = comparer ?? EqualityComparer<T>.Default;
            this.initialValue = GetTypedValue(value);
            this.currentValue = initialValue;
            NotifyOnChange = notifyOnChange;
        }

        public void SetValue(object newValue)
        {
            currentValue = GetTypedValue(newValue);
            // Before initialization the baseline follows the latest value, so values seen during
            // setup never count as modifications.
            if (!IsInitialized)
            {
                initialValue = currentValue;
            }
            // Recomputed on every call, so setting the baseline value back clears the flag. For
            // example, baseline 3, then 4, then 3 leaves IsModified false.
            IsModified = IsInitialized && !comparer.Equals(initialValue, currentValue);
        }

        private static T GetTypedValue(object value)
        {
            if (value is T typedValue)
            {
                return typedValue;
            }

            // allow conversion between int and other numeric types or other primitive types when needed.
            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                // A value that cannot be converted becomes default(T) instead of throwing, and it
                // is then compared like any other value.
                return default(T)!;
            }
        }
    }
}
