using LordaLin.Imms.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Models {

    public sealed partial class AppModel {

        /// <summary>
        /// Starts the session-scoped services (upload and feedback queues, downloads, app URI
        /// router, ...) for the session that has just been opened; DestroyUserSessionAsync stops
        /// them again. While this runs the session counts as resuming, so a logout meanwhile still
        /// logs out on the server.
        /// </summary>
        private async Task ResumeUserSessionAsync(UserSession session, CancellationToken ct) {
            this.resumingSession = session;
            try {
                await Task.WhenAll(this.serviceProvider.GetServices<ISessionScopedService>().Select(it => it.Start(ct)));
            }
            finally {
                this.resumingSession = null;
            }
        }
    }
}
