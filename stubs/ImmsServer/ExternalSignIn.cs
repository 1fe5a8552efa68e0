// Stand-in for an external sign-in page (a login provider whose login answers with a RedirectUrl): signs the named user in and sends the browser back to the server with a one-time ticket.
namespace ImmsServer;

/// <summary>
/// The page at external/signin signs in, without a form, the user the login named and redirects to the return
/// address with a ticket; the login that comes back with that address as its Referer takes the ticket once.
/// </summary>
public sealed class ExternalSignIn
{
    private readonly Dictionary<string, string> tickets = [];

    public string NewTicket(string user)
    {
        string ticket = IdentityProvider.Base64Url(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
        lock (tickets)
            tickets[ticket] = user;
        return ticket;
    }

    /// <summary>The user the ticket was issued for (the ticket is used up), else null.</summary>
    public string Take(string ticket)
    {
        lock (tickets)
            return ticket is not null && tickets.Remove(ticket, out string user) ? user : null;
    }

    public static void Map(WebApplication app)
    {
        app.MapGet("external/signin", (HttpRequest request, ExternalSignIn signIn) =>
        {
            string user = request.Query["user"], back = request.Query["return"];
            if (string.IsNullOrEmpty(user) || !Uri.TryCreate(back, UriKind.Absolute, out Uri returnUri))
                return Results.BadRequest();
            return Results.Redirect(new UriBuilder(returnUri) { Query = "ticket=" + Uri.EscapeDataString(signIn.NewTicket(user)) }.Uri.AbsoluteUri);
        });
    }
}
