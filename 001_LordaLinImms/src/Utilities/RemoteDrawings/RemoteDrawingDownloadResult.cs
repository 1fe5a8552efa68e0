/*
 * Records whether a download finished: success is an ErrorCode of None, and failure adds a
 * message.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed record RemoteDrawingDownloadResult(
	RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
	string? ErrorMessage = null)
{
	public bool IsSuccess => this.ErrorCode == RemoteDrawingErrorCode.None;

	public static RemoteDrawingDownloadResult Success() => new();

	public static RemoteDrawingDownloadResult Failure(
		RemoteDrawingErrorCode errorCode,
		string message)
		=> new(ErrorCode: errorCode, ErrorMessage: message);
}
