// Stand-in for Telerik's RadPasswordBox: a content control around a WPF PasswordBox.
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls;

public class RadPasswordBox : ContentControl
{
    private readonly PasswordBox box = new();

    public RadPasswordBox()
    {
        Content = box;
        box.PasswordChanged += (_, e) => PasswordChanged?.Invoke(this, e);
    }

    public event RoutedEventHandler? PasswordChanged;

    public string Password
    {
        get => box.Password;
        set => box.Password = value;
    }

    public System.Security.SecureString SecurePassword => box.SecurePassword;

    /// <summary>
    /// Only stored; unlike Telerik's control, nothing shows this content while the box is empty.
    /// </summary>
    public object? WatermarkContent { get; set; }
}
