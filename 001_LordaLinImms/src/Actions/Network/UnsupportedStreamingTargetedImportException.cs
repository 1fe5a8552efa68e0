/*
 * Marks a table whose targeted import cannot run by streaming.
 */
namespace LordaLin.Imms.Actions.Network;

internal sealed class UnsupportedStreamingTargetedImportException : NotSupportedException
{
	public string TableName { get; init; }
}
