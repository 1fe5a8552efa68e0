/*
 * Resets the render filter of every saved recent and favorite screen entry to the Assembly,
 * RedBadge and LockOut layers combined. ProvideScript uses the command only to find the folder
 * that holds the database. Execute then rewrites each of the two screen list files that exists,
 * and the script returns no SQL.
 */
using System.Diagnostics;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Renderers.RenderObjects;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace LordaLin.Imms.Data.Migrations;

public sealed class V0077_DefaultSPLNXViewToBoxesOnly : IScript
{
    private const string RenderFilterKey = "RenderFilter";

    private readonly ILogger logger = Logging.GetLogger<V0077_DefaultSPLNXViewToBoxesOnly>();

    public string ProvideScript(Func<System.Data.IDbCommand> dbCommandFactory)
    {
        using var command = dbCommandFactory();
        var connection = (SqliteConnection)command.Connection;
        var sessionPath = Path.GetDirectoryName(connection.DataSource);
        Execute(sessionPath);

        return string.Empty;
    }

    private void Execute(string sessionPath)
    {
        var stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

        // A missing or null folder path skips all work and the completion log.
        if (!Directory.Exists(sessionPath))
        {
            return;
        }

        var screenSettingsPath = Path.Combine(sessionPath, "ScreenSettings");
        foreach (var path in (ReadOnlySpan<string>)["RecentScreens", "FavoriteScreens"])
        {
            var filePath = Path.Combine(screenSettingsPath, path);
            if (File.Exists(filePath))
            {
                ProcessPath(filePath);
            }
        }

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);
    }

    private static void ProcessPath(string path)
    {
        try
        {
            // If parsing fails, or an element isn't an object, the catch handles it and that file
            // is not rewritten.
            var jsonArray = JArray.Parse(File.ReadAllText(path));

            //iterate over json array
            foreach (var token in jsonArray)
            {
                ProcessObject((JObject)token);
            }

            File.WriteAllText(path, jsonArray.ToString());
        }
        catch (Exception e)
        {
            ExceptionHandler.OnIgnoredException(e);
        }
    }

    private static void ProcessObject(JObject obj)
    {
        // JObject.Add throws when the name already exists, so the old value is removed first.
        // Every entry ends with the same flag value whatever it held before, and the property
        // moves to the end of the object.
        if (obj.ContainsKey(RenderFilterKey))
        {
            obj.Remove(RenderFilterKey);
        }

        var token = new JValue(RenderLayer.Assembly | RenderLayer.RedBadge | RenderLayer.LockOut);
        obj.Add(new JProperty(RenderFilterKey, token));
    }
}
