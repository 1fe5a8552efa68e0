namespace LordaLin.Imms.Utilities.DataLoader
{
    /// <summary>
    /// Picks the data loader type for the user and stores it.
    /// </summary>
    public interface IUserDataLoaderTypeManager
    {
        /// <summary>Updates the database with a value determining which data loader should be used</summary>
        /// <returns>Returns true if the data loader type was changed</returns>
        Task<bool> SetUserDataLoaderType(CancellationToken ct = default);
    }
}
