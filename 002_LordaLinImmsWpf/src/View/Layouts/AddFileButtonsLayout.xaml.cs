/*
 * Code-behind for a row of six attachment buttons (take photo or video, multi photo, attach photo,
 * video or file) that can be enabled or disabled together.
 */
using Telerik.Windows.Controls;
using System.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed partial class AddFileButtonsLayout : UserControl
{
    public AddFileButtonsLayout()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Applies the one flag to all six buttons. No method here toggles a single button.
    /// </summary>
    public void SetAllButtonsEnabled(bool enabled)
    {
        TakePhotoButton.IsEnabled = enabled;
        TakeVideoButton.IsEnabled = enabled;
        MultiPhotoButton.IsEnabled = enabled;
        AttachPhotoButton.IsEnabled = enabled;
        AttachVideoButton.IsEnabled = enabled;
        AttachFileButton.IsEnabled = enabled;
    }
}
