/*
 * Each call builds a new JiraFeedbackClient from the given configuration, passing null as its
 * second argument.
 */
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.Utilities
{
    public sealed class JiraFeedbackClientFactory : IJiraFeedbackClientFactory
    {
        public IJiraFeedbackClient Create(FeedBackClientConfig config)
            => new JiraFeedbackClient(config, null);
    }
}
