/*
 * Switches off the PM scheduling window setting in every stored user session whose store already
 * holds the IsUsePmSchedulingWindowEnabled key, and adds no key to sessions without it. No SQL is
 * produced: the script text is always empty and the command factory is never called.
 */
using System;
using System.Diagnostics;
using System.Linq;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Data.Migrations
{
    // ReSharper disable once InconsistentNaming
    public sealed class V0085_SustainmentUsersDisableScheduingWindow : IScript
    {
        private readonly ILogger logger = Logging.GetLogger<V0085_SustainmentUsersDisableScheduingWindow>();
        private readonly IHasUserSession hasUserSession;

        public V0085_SustainmentUsersDisableScheduingWindow(IHasUserSession hasUserSession = null)
        {
            this.hasUserSession = hasUserSession;
        }

        public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
        {
            var watch = Stopwatch.StartNew();
            logger.LogInformation("Executing {Type} ...", GetType().Name);
            // A null session source, profile or session list ends the run at once, before the
            // completion log.
            if (hasUserSession?.UserProfile?.Sessions == null)
                return string.Empty;
            foreach (var userSession in hasUserSession.UserProfile.Sessions.Where(userSession =>
                         userSession.Store.ContainsKey("IsUsePmSchedulingWindowEnabled")))
                userSession.Store.Set("IsUsePmSchedulingWindowEnabled", false);
            logger.LogInformation("{Type} completed. Elapsed: {TotalElapsedTime}", GetType().Name, watch.Elapsed);
            return string.Empty;
        }
    }
}
