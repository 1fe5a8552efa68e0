/*
 * Kinds of artifact a remote preload job can produce.
 */
namespace LordaLin.Imms.Models;

public enum ArtifactType
{
    Database,
    FilesArchive,
    SqlDiff
}
