/*
 * Renames entries in the saved recent and favorite screen lists, replacing Drawings and Devices
 * with Drawings inside each entry's Name. The database is used only to find the folder that holds
 * its file. Execute looks for a ScreenSettings subfolder there, and ProcessPath rewrites each list
 * file using ProcessObject.
 */
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Migrations
{
    /// <summary>
    /// This migration replaces DrawingsandDevices name with Drawings
    /// </summary>
    public class V0070_RenamingDrawingAndDevicesInFavorites : IScript
    {
        private readonly ILogger logger = Logging.GetLogger<V0070_RenamingDrawingAndDevicesInFavorites>();
        private const string NameKey = "Name";

        public string ProvideScript(Func<IDbCommand> dbCommandFactory)
        {
            using var dbCommand = dbCommandFactory();
            // The cast requires a SqliteConnection; the folder of its DataSource file is treated
            // as the session folder.
            Execute(Path.GetDirectoryName(((SqliteConnection)dbCommand.Connection!).DataSource));
            return string.Empty;
        }

        private void Execute(string? sessionPath)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            logger.LogInformation("Executing " + GetType().Name + " ...");
            
            // Directory.Exists also returns false for a null path, so a missing directory name
            // ends the run without logging completion.
            if (!Directory.Exists(sessionPath))
            {
                return;
            }
            
            string screenSettingPath = Path.Combine(sessionPath, "ScreenSettings");
            foreach (string file in new[] { "RecentScreens", "FavoriteScreens" })
            {
                string recentsPath = Path.Combine(screenSettingPath, file);
                if (File.Exists(recentsPath))
                {
                    ProcessPath(recentsPath);
                }
            }
            
            logger.LogInformation($"{GetType().Name} completed. Elapsed: {stopwatch.Elapsed}");
        }

        private void ProcessPath(string path)
        {
            try
            {
                // The file must be a JSON array of objects. A non-object element makes the foreach
                // cast throw, and because the write comes after the loop, the file is then left
                // unchanged.
                JArray jObject = JArray.Parse(File.ReadAllText(path));
                foreach (JObject child in jObject)
                {
                    ProcessObject(child);
                }
                
                File.WriteAllText(path, jObject.ToString());
            }
            catch (Exception e)
            {
                // A read, parse or write failure is only reported, so one bad file does not stop
                // the other list.
                ExceptionHandler.OnIgnoredException(e);
            }
        }

        private void ProcessObject(JObject obj)
        {
            string value = obj.GetValue(NameKey)?.ToString() ?? string.Empty;
            if (string.IsNullOrEmpty(value) || !value.Contains("Drawings and Devices"))
            {
                return;
            }

            // Every occurrence is replaced, so Drawings and Devices Map becomes Drawings Map.
            // Removing and re-adding the key moves Name to the end of the object.
            value = value.Replace("Drawings and Devices", "Drawings");
            obj.Remove(NameKey);
            obj.Add(NameKey, new JValue(value));
        }
    }
}
