namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Logical camera device that a caller can request.
    /// </summary>
    public enum CameraDevice
    {
        /// <summary>
        /// Rear is first, so it is the default value.
        /// </summary>
        Rear,
        Front,
    }
}
