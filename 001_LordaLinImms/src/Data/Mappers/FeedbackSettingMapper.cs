/*
 * Copies feedback settings between the instance-setting MDTO and the stored FeedbackSetting, field
 * by field in both directions. Unlike the entity mappers, it calls no base mapper and never uses
 * the mapper argument. Only the listed fields move: the contact email, connection details and
 * credentials, project and ticket defaults, and an enabled flag.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

static class FeedbackSettingMapper
{
    internal static FeedbackSetting Map(InstanceSettingFeedbackSetting_MDTO input, FeedbackSetting output, IMapper mapper)
    {
        // Every value, including the credential fields, is assigned directly with no conversion or
        // validation.
        output.Email = input.Email;
        output.JiraUrl = input.JiraUrl;
        output.JiraConsumerKey = input.JiraConsumerKey;
        output.JiraConsumerSecret = input.JiraConsumerSecret;
        output.JiraAccessToken = input.JiraAccessToken;
        output.JiraTokenSecret = input.JiraTokenSecret;
        output.JiraProject = input.JiraProject;
        output.JiraTicketType = input.JiraTicketType;
        output.JiraTicketPriority = input.JiraTicketPriority;
        output.JiraFeedbackEnabled = input.JiraFeedbackEnabled;
        return output;
    }

    /// <summary>
    /// Reverse copy. Any field added to FeedbackSetting must be added to both methods, or it will
    /// be lost on a round trip.
    /// </summary>
    internal static InstanceSettingFeedbackSetting_MDTO Map(FeedbackSetting input, InstanceSettingFeedbackSetting_MDTO output, IMapper mapper)
    {
        output.Email = input.Email;
        output.JiraUrl = input.JiraUrl;
        output.JiraConsumerKey = input.JiraConsumerKey;
        output.JiraConsumerSecret = input.JiraConsumerSecret;
        output.JiraAccessToken = input.JiraAccessToken;
        output.JiraTokenSecret = input.JiraTokenSecret;
        output.JiraProject = input.JiraProject;
        output.JiraTicketType = input.JiraTicketType;
        output.JiraTicketPriority = input.JiraTicketPriority;
        output.JiraFeedbackEnabled = input.JiraFeedbackEnabled;
        return output;
    }
}
