/*
 * Loads this form section's markup through InitializeComponent and adds no logic.
 */
namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class DeviceAssetTransitionFormInstallationSectionLayout
{
    public DeviceAssetTransitionFormInstallationSectionLayout()
        => InitializeComponent();
}
