/*
 * Event data that says which kind of task-details presentation is being requested.
 */
namespace LordaLin.Imms.Models;

public sealed class BteTaskDetailsPresentationRequestedEventArgs : EventArgs
{
	public BteTaskDetailsPresentationRequestedEventArgs(
		BteTaskDetailsPresentationRequestType requestType)
	{
		RequestType = requestType;
	}

	public BteTaskDetailsPresentationRequestType RequestType { get; }
}
