/*
 * Persists a crash record with counts, timestamps, version text and a description of the
 * exception. GenerateCrashLog checks its arguments, reads the app version from the registered
 * IVersionTracking service and fills three fields: the application information from
 * GenerateApplicationInformation, the current version, and the text of the exception cause. It
 * does not set InitialCreation, Updated or NumberOfCrashes, so those keep their default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using LordaLin.Imms;
using LordaLin.Imms.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Data.Entities
{
    public class CrashLog : DataEntity, IEntityTypeConfiguration<CrashLog>
    {
        DateTime initialCreation;
        public DateTime InitialCreation { get => initialCreation; set => SetProperty(ref initialCreation, value); }

        DateTime updated;
        public DateTime Updated { get => updated; set => SetProperty(ref updated, value); }

        int numberOfCrashes;
        public int NumberOfCrashes { get => numberOfCrashes; set => SetProperty(ref numberOfCrashes, value); }

        string applicationInformation;
        public string ApplicationInformation { get => applicationInformation; set => SetProperty(ref applicationInformation, value); }

        string applicationVersion;
        public string ApplicationVersion { get => applicationVersion; set => SetProperty(ref applicationVersion, value); }

        string crashData;
        public string CrashData { get => crashData; set => SetProperty(ref crashData, value); }

        public void Configure(EntityTypeBuilder<CrashLog> entity)
        {
            base.Configure(entity);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null exception or a null session before any service
        /// is looked up.
        /// </summary>
        public static CrashLog GenerateCrashLog(Exception e, UserSession userSession)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            if (userSession is null)
            {
                throw new ArgumentNullException(nameof(userSession));
            }

            var versionTracking = App.Essentials.Get<IVersionTracking>();

            // CrashData stores the string form of what GetExceptionCause returns for e, not e
            // itself.
            return new CrashLog()
            {
                ApplicationInformation = GenerateApplicationInformation(userSession),
                ApplicationVersion = versionTracking.CurrentVersion,
                CrashData = e.GetExceptionCause().ToString()
            };
        }

        private static string GenerateApplicationInformation(UserSession userSession)
        {
            // Both services are fetched from App.Essentials on each call instead of being passed
            // in.
            var versionTracking = App.Essentials.Get<IVersionTracking>();
            var deviceInfo = App.Essentials.Get<IDeviceInfo>();

            // Joins the lines with the platform newline. The schema version line ends with an
            // extra newline, so a blank line separates the two blocks, for example 'Client Schema
            // Version: 3', then a blank line, then 'Device Information:'.
            return string.Join(Environment.NewLine, new List<string>
                {
                    "Application Information:",
                    $"Server Host: {userSession.Uri.Host}",
                    $"UserName: {userSession.UserName}",
                    $"Mobile Version: {versionTracking.CurrentVersion}",
                    $"Client Schema Version: {ImmsClient.SchemaVersion}{Environment.NewLine}",
                    $"Device Information:",
                    $"Device Model: {deviceInfo.Model}",
                    $"Manufacturer: {deviceInfo.Manufacturer}",
                    $"Operating System Version: {deviceInfo.VersionString}",
                    $"Platform: {deviceInfo.Platform}",
                    $"Device Type: {deviceInfo.DeviceType}"
                });
        }
    }
}
