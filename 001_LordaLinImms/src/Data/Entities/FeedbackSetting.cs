using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities
{
    /// <summary>
    /// This class declares feedback settings.
    /// </summary>
    [Owned]
    public class FeedbackSetting : DataComponent
    {
        /// <summary>
        /// The flag stays true whenever the owned component is present, so a row with every other
        /// column null still loads as an object instead of null.
        /// </summary>
        [DataComponentDefined]
        [Required]
        public bool Defined
        {
            get => field;
            set => SetProperty(ref field, value);
        } = true;

        /// <summary>
        /// Contact email.
        /// </summary>
        public string? Email
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// URL of Jira.
        /// </summary>
        public string? JiraUrl
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Consumer key of Jira.
        /// </summary>
        public string? JiraConsumerKey
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Consumer secret of Jira.
        /// </summary>
        public string? JiraConsumerSecret
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Access token of Jira.
        /// </summary>
        public string? JiraAccessToken
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Token secret of Jira.
        /// </summary>
        public string? JiraTokenSecret
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Project of Jira.
        /// </summary>
        public string? JiraProject
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Ticket type of Jira.
        /// </summary>
        public string? JiraTicketType
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Ticket priority of Jira.
        /// </summary>
        public string? JiraTicketPriority
        {
            get => field;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Enables feedback from users to the Jira.
        /// </summary>
        public bool? JiraFeedbackEnabled
        {
            get => field;
            set => SetProperty(ref field, value);
        }
    }
}
