namespace LordaLin.Imms.Utilities;

/// <summary>
/// Directory and Name stay null unless set; DefaultCamera starts at the enum's default value.
/// </summary>
public class StoreCameraMediaOptions : PickMediaOptions
{
	/// <summary>
	///     Represents the default camera to be used when storing media.
	/// </summary>
	/// <remarks>
	///     <para>
	///         This property determines whether <see cref="CameraDevice.Rear" /> or <see cref="CameraDevice.Front" /> camera be
	///         used by default.
	///     </para>
	///     <para>
	///         If the selected camera is not found or available it will use the other ("Rear" defaults to "Front" and vice
	///         versa).
	///     </para>
	/// </remarks>
	public CameraDevice DefaultCamera { get; set; }

	/// <summary>
	///     Represents the sub-directory structure for storing the media files within the public directory.
	/// </summary>
	public string Directory { get; set; }

	/// <summary>
	///     Represents the name for the file of the media.
	/// </summary>
	public string Name { get; set; }
}
