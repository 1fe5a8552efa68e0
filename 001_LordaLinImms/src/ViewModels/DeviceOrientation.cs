namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Describes the orientation based on the <see cref="DrawingFile"/>
/// dimensions.
/// </summary>
public enum DeviceOrientation
{
    /// <summary>
    /// Square covers equal width and height.
    /// </summary>
    Landscape,
    Portrait,
    Square,
    Unknown
}
