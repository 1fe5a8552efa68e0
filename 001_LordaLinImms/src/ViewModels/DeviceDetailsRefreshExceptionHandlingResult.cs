namespace LordaLin.Imms.ViewModels;

/// <summary>Identifies how an exception raised during a device details refresh has to be handled.</summary>
internal enum DeviceDetailsRefreshExceptionHandlingResult
{
    /// <summary>Handled exception.</summary>
    Handled,

    /// <summary>Rethrow the exception.</summary>
    Rethrow,
}
