namespace LordaLin.Imms.Utilities.DataLoader;

/// <summary>
///     To reduce overhead provides common methods for Data Loader Types that are processed the same.
/// </summary>
public static class DataLoaderTypeExtensions
{
    /// <summary>
    ///    If DataLoadType is processed the same as contract return true.
    /// </summary>
    /// <param name="dataLoaderType">The data load type.</param>
    /// <returns><c>true</c> when DataLoadType is processed the same as contract.; otherwise, <c>false</c>.</returns>
    public static bool IsContractLoadingType(this DataLoaderType dataLoaderType)
    {
        // Production cells count as contract loading, matching the factory, which gives both kinds
        // the same session setup and settings services.
        return dataLoaderType == DataLoaderType.Contract || dataLoaderType == DataLoaderType.ProductionCell;
    }
}
