namespace LordaLin.Imms.Services
{
    /// <summary>
    ///     Resets the pooled HTTP clients once the network comes back after an outage. It works
    ///     from the moment it is created, so the app resolves it at start-up.
    /// </summary>
    public interface INetworkClientResetService
    {
    }
}
