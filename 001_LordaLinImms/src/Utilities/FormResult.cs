namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// The Form Result Enum.
    /// </summary>
    public enum FormResult
    {
        /// <summary>
        /// Unknown result value. 
        /// </summary>
        NotSet = 0,

        /// <summary>
        /// Pass, indicates an acceptable result.
        /// </summary>
        Pass = 1,

        /// <summary>
        /// Fail, indicates an unacceptable result. 
        /// </summary>
        Fail = 2,
    }
}
