/*
 * Network name lookup that always returns null.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Wpf.Utilities;

public sealed class WinNetworkManager : INetworkManager
{
	public Task<string?> GetNetworkName(CancellationToken ct = default) => Task.FromResult<string?>(default);
}
