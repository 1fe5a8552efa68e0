namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// The form display type Enum.
    /// </summary>
    public enum FormDisplayType
    {
        /// <summary>
        /// Editable Form records data, workflows using the data can be defined
        /// for userful automated actions with the data recorded on the form
        /// </summary>
        Editable,
        /// <summary>
        /// ReadOnly Property forms can only display information.
        /// No actions or field data can be edited changed in these forms
        /// </summary>
        ReadOnly,
        /// <summary>
        /// This will create a ReadOnly form where one field is editable
        /// Useful for report only forms to record the final data
        /// </summary>
        ReadOnlyCanBeEditable,
        /// <summary>
        /// This will create a form where all fields and actions are readonly
        /// It is the same as FormDisplayType.Readonly, except there will be no actions available
        /// Useful when trying to view a property form as read only
        /// </summary>
        ReadOnlyNoActions
    }
}
