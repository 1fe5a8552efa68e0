/*
 * Outcome of a preload run: success flag, job id and artifact type.
 */
namespace LordaLin.Imms.Models;

public sealed class RemotePreloadManagerResult
{
    public bool Success { get; set; }
    public string JobId { get; set; }
    public ArtifactType Type { get; set; }
}
