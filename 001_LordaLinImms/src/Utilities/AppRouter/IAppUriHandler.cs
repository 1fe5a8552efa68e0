using System;

namespace LordaLin.Imms.Utilities.AppRouter
{
    /// <summary>
    /// Receives URIs and passes them to registered event handlers.
    /// </summary>
    public interface IAppUriHandler
    {
        void AddUriReceivedEventHandler(EventHandler<AppUriHandlerEventArgs> uriReceived);
        void RemoveUriReceivedEventHandler(EventHandler<AppUriHandlerEventArgs> uriReceived);

        /// <summary>
        /// Add a Uri to be handled by the app router
        /// </summary>
        void Add(Uri uri);
    }
}
