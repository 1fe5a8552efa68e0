// Stand-in for the maintenance server: GET InstanceSetting, the instance settings that point the client at the outside services (issue tracker, drawing stores).
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// The one instance setting, the seed's with the "InstanceSetting" setting laid over it, with the feedback tracker's address
/// (this server + "jira") and account, and the Microsoft and Autodesk client ids the remote-drawing
/// connectors are configured with.
/// </summary>
public static class InstanceSettingEndpoints
{
    public static void Map(RouteGroupBuilder secured)
    {
        secured.MapGet("InstanceSetting", (HttpRequest request, ServerState state, IConfiguration configuration) =>
            Wire.List(state, [Current(request, state, configuration)]));
    }

    /// <summary>The seed's instance setting (a new one when it has none) with the settings' values laid over it.</summary>
    public static InstanceSetting_MDTO Current(HttpRequest request, ServerState state, IConfiguration configuration)
    {
        var setting = state.Plain("InstanceSetting", null).Data.OfType<InstanceSetting_MDTO>().FirstOrDefault() ?? new InstanceSetting_MDTO { Id = 1 };
        configuration.GetSection("InstanceSetting").Bind(setting);
        setting.FeedbackSetting ??= new InstanceSettingFeedbackSetting_MDTO();
        setting.FeedbackSetting.JiraUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/jira";
        setting.FeedbackSetting.JiraConsumerKey = configuration["Tracker:User"];
        setting.FeedbackSetting.JiraConsumerSecret = configuration["Tracker:Token"];
        return setting;
    }
}
