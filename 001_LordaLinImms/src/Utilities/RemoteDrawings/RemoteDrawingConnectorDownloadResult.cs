/*
 * Holds a connector download's outcome: an open stream on success, or an error code with an
 * optional message and HTTP status on failure. Disposing the result disposes the stream it holds.
 */
using System.Net;

namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed record RemoteDrawingConnectorDownloadResult(
	Stream? Stream,
	RemoteDrawingErrorCode ErrorCode = RemoteDrawingErrorCode.None,
	string? ErrorMessage = null,
	HttpStatusCode? StatusCode = null) : IDisposable
{
	public bool IsSuccess => this.ErrorCode == RemoteDrawingErrorCode.None;

	/// <summary>
	/// A null stream throws, so this factory never builds a success result with nothing to read.
	/// </summary>
	public static RemoteDrawingConnectorDownloadResult Success(Stream stream)
		=> new(stream ?? throw new ArgumentNullException(nameof(stream)));

	public static RemoteDrawingConnectorDownloadResult Failure(
		RemoteDrawingErrorCode errorCode,
		string? message = null,
		HttpStatusCode? statusCode = null)
		=> new(Stream: null, ErrorCode: errorCode, ErrorMessage: message, StatusCode: statusCode);

	public void Dispose() => this.Stream?.Dispose();
}
