// Stand-in for the maintenance server: GET InstanceSetting, the instance settings that point the client at the outside services (issue tracker, drawing stores).
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// The one instance setting, from the "InstanceSetting" setting, with the feedback tracker's address
/// (this server + "jira") and account, and the Microsoft and Autodesk client ids the remote-drawing
/// connectors are configured with.
/// </summary>
public static class InstanceSettingEndpoints
{
    public static void Map(RouteGroupBuilder secured)
    {
        secured.MapGet("InstanceSetting", (HttpRequest request, ServerState state, IConfiguration configuration) =>
        {
            var setting = configuration.GetSection("InstanceSetting").Get<InstanceSetting_MDTO>() ?? new InstanceSetting_MDTO();
            setting.Id = 1;
            setting.FeedbackSetting ??= new InstanceSettingFeedbackSetting_MDTO();
            setting.FeedbackSetting.JiraUrl = $"{request.Scheme}://{request.Host}{request.PathBase}/jira";
            setting.FeedbackSetting.JiraConsumerKey = configuration["Tracker:User"];
            setting.FeedbackSetting.JiraConsumerSecret = configuration["Tracker:Token"];
            return Wire.List(state, [setting]);
        });
    }
}
