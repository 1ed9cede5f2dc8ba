using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace ZennoVan.Common.VersionUpdater
{
    /// <summary>
    /// The registry keys and version lookups that Profile relies on. The program key is
    /// HKEY_CURRENT_USER\Software\Qualeria\JobOffice, named after the data folders Profile uses.
    /// </summary>
    public static class ProfileHelper
    {
        public static RegistryKey GetJobOfficeRegKey()
        {
            return Registry.CurrentUser.CreateSubKey(@"Software\Qualeria\JobOffice");
        }

        /// <summary>
        /// One value per registered profile: profile name -> profile folder.
        /// </summary>
        public static RegistryKey GetProfilesRegKey()
        {
            return GetJobOfficeRegKey().CreateSubKey("Profiles");
        }

        public static String LastRunProfile
        {
            get { return (String)GetJobOfficeRegKey().GetValue("LastRunProfile"); }
            set { GetJobOfficeRegKey().SetValue("LastRunProfile", value); }
        }

        /// <summary>
        /// The full path of the launcher's executable; null when the launcher has not set it.
        /// </summary>
        public static String AppLauncherPath
        {
            get { return (String)GetJobOfficeRegKey().GetValue("AppLauncherPath"); }
        }

        /// <summary>
        /// The RequiredSetupVersion app setting of JobOffice.exe.config in the version folder, or
        /// null when the file or the setting is missing.
        /// </summary>
        public static String GetRequiredSetupVersion(String versionFolder)
        {
            var exeConfigPath = Path.Combine(versionFolder, "JobOffice.exe.config");
            if (!File.Exists(exeConfigPath))
                return null;

            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = exeConfigPath }, ConfigurationUserLevel.None);
            KeyValueConfigurationElement element = config.AppSettings.Settings["RequiredSetupVersion"];
            return element != null ? element.Value : null;
        }

        /// <summary>
        /// The highest folder name in the profile's BinPath that is a version number, or null.
        /// </summary>
        public static String GetLatestVersionNumber(Profile profile)
        {
            if (!Directory.Exists(profile.BinPath))
                return null;

            return HighestVersion(Directory.GetDirectories(profile.BinPath).Select(Path.GetFileName));
        }

        internal static String HighestVersion(IEnumerable<String> names)
        {
            return names.Where(name => Version.TryParse(name, out _))
                .OrderByDescending(name => new Version(name))
                .FirstOrDefault();
        }
    }
}
