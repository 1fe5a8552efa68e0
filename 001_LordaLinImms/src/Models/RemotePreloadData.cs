/*
 * Identifier and token that name one remote preload job.
 */
namespace LordaLin.Imms.Models;

public sealed class RemotePreloadData
{
    public string PreloadJobId { get; set; }
    public string PreloadToken { get; set; }
}
