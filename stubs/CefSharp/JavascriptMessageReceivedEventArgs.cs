// Stand-in for CefSharp's JavascriptMessageReceivedEventArgs: a message a page posted with CefSharp.PostMessage.
namespace CefSharp;

public class JavascriptMessageReceivedEventArgs : EventArgs
{
    public JavascriptMessageReceivedEventArgs(object? message)
    {
        Message = message;
    }

    public object? Message { get; }
}
