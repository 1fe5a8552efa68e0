namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// A Due Date is an enum value indicating the tasks due date that is user selected.
    /// </summary>
    public enum DueDate
    {
        /// <summary>
        /// Values are fixed, and Today is 0, so the default value is Today.
        /// </summary>
        Today = 0,
        PastDue = 1,
        All = 2
    }
}
