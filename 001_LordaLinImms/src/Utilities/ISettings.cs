/*
 * Declares settings that expose their backing ISettingStore and property change notifications.
 */
using System.ComponentModel;

namespace LordaLin.Imms.Utilities;

public interface ISettings : INotifyPropertyChanging, INotifyPropertyChanged
{        
    ISettingStore Store { get; }
}
