namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// The form type Enum.
    /// </summary>
    public enum FormType
    {
        /// <summary>
        /// Native form Pane
        /// </summary>
        Native,
        /// <summary>
        /// Pdf form Pane
        /// </summary>
        Pdf,
    }

}
