/*
 * Modal message dialog typed to MessageViewModel. The file also holds a one-way converter that
 * maps a boolean to a grid column span.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;

using DynamicData;

using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

using ReactiveUI;

namespace LordaLin.Imms.Wpf.View.Dialogs
{
    [WindowPresentation(WindowId = "MessageDialog", Modal = true)]
    public partial class MessageDialog : WindowView<MessageViewModel>
    {
        #region Constructors
        public MessageDialog()
        {
            this.InitializeComponent();
        }
        #endregion Constructors
    }

    public sealed class FalseToColumnSpanTwoConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True gives span 1 and false gives span 2. A non-boolean returns UnsetValue, so the
            // binding falls back to its default.
            return value is bool b ? (b ? 1 : 2) : System.Windows.DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// One-way only: converting back always gives UnsetValue.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => System.Windows.DependencyProperty.UnsetValue;
    }
}
