/*
 * Init-only settings for the feedback issue client, built by CreateFeedbackAction.GetClientConfig;
 * Username and Password hold the consumer key and secret from the instance feedback setting.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class FeedBackClientConfig
{
    public string Url { get; init; }

    public string Username { get; init; }

    public string Password { get; init; }

    public string Project { get; init; }

    public string TicketTypeId { get; init; }

    public string TicketType { get; init; }

    public string TicketPriority { get; init; }
}
