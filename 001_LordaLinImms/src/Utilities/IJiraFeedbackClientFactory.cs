/*
 * Abstracts how a Jira feedback client is built from a feedback configuration.
 */
using LordaLin.Imms.Actions;

namespace LordaLin.Imms.Utilities
{
    public interface IJiraFeedbackClientFactory
    {
        IJiraFeedbackClient Create(FeedBackClientConfig config);
    }
}
