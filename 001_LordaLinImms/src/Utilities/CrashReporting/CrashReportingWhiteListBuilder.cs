/*
 * Collects domain fragments and builds a checker that enables crash reporting for a domain when
 * the domain contains any collected fragment.
 */
namespace LordaLin.Imms.Utilities.CrashReporting;

public sealed class CrashReportingWhiteListBuilder
{
    private readonly List<string> urls = new();

    public CrashReportingWhiteListBuilder AddDefaultDomains() =>
        AddDomain(".field-portal.example")
            .AddDomain(".vendor.example")
            .AddDomain(".vendor-research.example")
            .AddDomain(".google.com");

    public CrashReportingWhiteListBuilder AddDomain(string domain)
    {
        // Whitespace-only input is rejected as well as null and empty.
        if (string.IsNullOrWhiteSpace(domain))
        {
            throw new ArgumentNullException(nameof(domain));
        }

        urls.Add(domain);
        return this;
    }

    public CrashReportingWhiteListChecker Build() =>
        new(urls);
}

public sealed class CrashReportingWhiteListChecker
{
    private readonly List<string> urls;

    internal CrashReportingWhiteListChecker(List<string> urls) =>
        this.urls = urls ?? throw new ArgumentNullException(nameof(urls));

    /// <summary>
    /// This is a substring test, so "api.vendor.example" matches ".vendor.example". An empty list
    /// returns false.
    /// </summary>
    public bool EnableCrashReportingForDomain(string domain) =>
        urls.Any(domain.Contains);
}
