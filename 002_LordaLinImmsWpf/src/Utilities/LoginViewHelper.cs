using System.Text.RegularExpressions;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// The texts the login window shows and when it shows them.
/// </summary>
public static partial class LoginViewHelper
{
    /// <summary>
    /// The message on one line: line breaks and runs of white space become one space; null gives "".
    /// </summary>
    public static string GetSingleLineMessage(string? message) =>
        string.IsNullOrWhiteSpace(message) ? string.Empty : WhiteSpace().Replace(message, " ").Trim();

    /// <summary>
    /// The user message, or the default message when there is none.
    /// </summary>
    public static string GetDisplayUserMessage(string? userMessage, string defaultUserMessage) =>
        string.IsNullOrWhiteSpace(userMessage) ? defaultUserMessage : userMessage;

    /// <summary>
    /// The provider's prompt (what entices users to sign in with it), else its name.
    /// </summary>
    public static string GetProviderChipText(AuthenticationProvider authenticationProvider)
    {
        ArgumentNullException.ThrowIfNull(authenticationProvider);
        return string.IsNullOrWhiteSpace(authenticationProvider.UserPrompt)
            ? authenticationProvider.Name
            : authenticationProvider.UserPrompt;
    }

    /// <summary>
    /// A message is shown when there is one and it is not what the selected provider's chip already says.
    /// </summary>
    public static bool ShouldShowUserMessage(string? userMessage, AuthenticationProvider? authenticationProvider) =>
        !string.IsNullOrWhiteSpace(userMessage)
        && (authenticationProvider == null || !string.Equals(userMessage, authenticationProvider.GetProviderMessageText(), StringComparison.Ordinal));

    /// <summary>
    /// The tip is about signing in with a user name and password, so it is shown only when there is a
    /// tip and the selected provider (if any) asks for them.
    /// </summary>
    public static bool ShouldShowTipText(string? tipText, AuthenticationProvider? authenticationProvider) =>
        !string.IsNullOrWhiteSpace(tipText)
        && (authenticationProvider == null || authenticationProvider.ShouldDisplayUsernameField());

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpace();
}
