namespace LordaLin.Imms.Utilities;

/// <summary>
/// Options for picking a media file; the base that <see cref="StoreCameraMediaOptions"/> extends with the camera and storage settings.
/// </summary>
public class PickMediaOptions
{
}
