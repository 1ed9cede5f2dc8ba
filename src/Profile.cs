/*
 * Keeps one shared profile object whose folder and per-profile config file decide where program
 * versions live, which version is launched and which settings apply. The static lookups Get,
 * GetByStartupPath and GetFromTemplate each overwrite ProfilePath and Name on that same Instance
 * and return it. Instance members then derive ConfigPath and the Bin and version folders from
 * those two values. Each setting property reads or writes one appSettings entry by reopening the
 * mapped config file on every access. Create, Register and Delete keep the profile folder and the
 * helper's profile key in step, and RecoverIfInvalid keeps a backup copy of the config for
 * restoring.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ZennoVan.Common.VersionUpdater
{
    public class Profile
    {
        /// <summary>
        /// Created on first use by Instance. The lookups change the fields of this single object
        /// instead of making a new one, so any reference taken earlier also sees later switches to
        /// another profile.
        /// </summary>
        static Profile _profile = null;
        private Profile()
        {
            
        }
        public static Profile Instance
        {
            get
            {
                if (_profile == null)
                {
                    _profile = new Profile();
                }

                return _profile;
            }
        }

        public String Name { get; set; }
        public String ProfilePath { get; set; }
        public string ConfigPath
        {
            // Example: ProfilePath C:\P\Work and Name Work give C:\P\Work\Work.Config. When either
            // value is unset this is null, so GetConfig returns null and every setting falls back
            // to its default.
            get { return (ProfilePath != null && Name != null) ? Path.Combine(ProfilePath, Name + ".Config") : null; }
        }
        public bool IsValidProfile
        {
            get 
            {
                // A profile counts as valid only when both the Bin subfolder and the config file
                // exist. The folder alone is not enough.
                return ProfilePath != null 
                    && Directory.Exists(System.IO.Path.Combine(ProfilePath, "Bin")) 
                    && ConfigPath != null
                    && File.Exists(ConfigPath); 
            }
        }

        public string EnvironmentId
        {
            get { return SettingGet("EnvironmentId"); }
            set { SettingSave("EnvironmentId", value); }
        }

        public String DownloadLocation
        {
            get
            {
                // Read location from registry
                var downloadLocation = (String)ProfileHelper.GetJobOfficeRegKey().GetValue("DownloadPath");
                // Order of precedence: a DownloadPath value under the helper's key wins, then the
                // profile's DownloadLocation setting, then a fixed folder under common application
                // data.
                if (downloadLocation != null)
                    return downloadLocation;

                return SettingGet("DownloadLocation") // from per profile config file
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        @"Qualeria\JobOffice\Downloads"); // default if not exist
            }
            set { SettingSave("DownloadLocation", value); }
        }

        public String GetSetupFileLocation(string setupVersion)
        {
            // Example: a DownloadLocation of D:\Dl and version 2.1 give
            // D:\Dl\SetupVersions\2.1.exe.
            return Path.Combine(DownloadLocation, @"SetupVersions\" + setupVersion + ".exe");
        }       
        
        public String CurrentVersion
        {
            get { return SettingGet("CurrentVersion"); }
            set { SettingSave("CurrentVersion", value); }
        }

        public String InstalledVersion
        {
            get { return SettingGet("InstalledVersion"); }
            set { SettingSave("InstalledVersion", value); }
        }

        public String PreviousVersion
        {
            get { return SettingGet("PreviousVersion"); }
            set { SettingSave("PreviousVersion", value); }
        }

        public String OrgNo
        {
            get { return SettingGet("OrgNo"); }
            set { SettingSave("OrgNo", value); }
        }

        public String MachineID
        {
            get { return SettingGet("MachineID"); }
            set { SettingSave("MachineID", value); }
        }

        public String LocalStorageOption
        {
            get { return SettingGet("LocalStorageOption"); }
            set { SettingSave("LocalStorageOption", value); }
        }

        public Int32 CleanUpDays
        {
            // A missing key yields the default text "30", so the result is 30 days.
            get
            {
                // Non-numeric text throws FormatException.
                return Convert.ToInt32(SettingGet("CleanUpDays", "30"));
            }
            set { SettingSave("CleanUpDays", value.ToString()); }
        }

        public bool UserBackupDisabled
        {
            // Only the exact text "1" reads as true. Any other stored text, including "true",
            // reads as false.
            get => SettingGet("UserBackupDisabled", "0") == "1";
            set => SettingSave("UserBackupDisabled", value ? "1" : "0");
        }

        public bool UpgradeBackupDisabled
        {
            get => SettingGet("UpgradeBackupDisabled", "0") == "1";
            set => SettingSave("UpgradeBackupDisabled", value ? "1" : "0");
        }

        public string BinPath
        {
            get
            {
                // Same precedence as DownloadLocation. A BinPath value under the helper's key
                // wins, then the profile's BinPath setting, then the Bin folder inside
                // ProfilePath.
                var binPath = (string) ProfileHelper.GetJobOfficeRegKey().GetValue("BinPath");
                if (binPath != null)
                    return binPath;

                return SettingGet("BinPath", Path.Combine(ProfilePath, "Bin"));
            }
        }

        /// <summary>
        /// The folder containing all profile folders
        /// </summary>
        public static String DefaultProfilesFolder
        {
            get
            {
                // ProfileDir is read from the running executable's own app settings, not from the
                // profile's config file.
                var profileDir = ConfigurationManager.AppSettings["ProfileDir"];
                if (String.IsNullOrEmpty(profileDir))
                {
                    profileDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                }
                return Path.Combine(profileDir, @"Qualeria as\JobOffice\Profiles");
            }
        }

        /// <summary>
        /// exePath is treated as a directory, the folder holding the running executable. The first
        /// guess takes the folder two levels above it as the profile path. If that profile is not
        /// valid, each registered profile name is tried, and the first valid one whose BinPath is a
        /// case-insensitive prefix of the executable folder is kept. Any exception is swallowed,
        /// and Instance is returned in whatever state the last Get left it.
        /// </summary>
        public static Profile GetByStartupPath(string exePath)
        {
            try
            {
                var exeDir = new DirectoryInfo(exePath);
                // Profile name is found by getting exe location 2 levels up (because we are in a ./bin/{jobversion} dir)
                if (exeDir.Parent != null && exeDir.Parent.Parent != null)
                {
                    Get(exeDir.Parent.Parent.FullName);
                    if (!Instance.IsValidProfile)
                    {
                        // Lookup by other profiles registered
                        bool found = false;
                        foreach (var valueName in ProfileHelper.GetProfilesRegKey().GetValueNames())
                        {
                            Get(valueName);
                            if (Instance.IsValidProfile && exeDir.FullName.StartsWith(Instance.BinPath, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found) // use the original attempt
                        {
                            // Without this second call, Instance would be left on the last
                            // registered profile scanned.
                            Get(exeDir.Parent.Parent.FullName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return Instance;
        }


        public static bool IsRegistered(String profileId)
        {
            // True whenever the helper's profile key holds any value under this id, whether or not
            // the folder still exists.
            return ProfileHelper.GetProfilesRegKey().GetValue(profileId, null) != null;
        }

        public static Profile Get(String profileId)
        {
            // The parameter can be either the name of a profile or the full path to the folder
            // If given a path, the name is extracted as the folder name
            var result = Instance;
            // Example: Get("Work") is not an existing directory, so it resolves to the path stored
            // under "Work", or to DefaultProfilesFolder\Work when nothing is stored there. An
            // empty id uses the last-run profile, or "Default".
            if (!String.IsNullOrEmpty(profileId) && Directory.Exists(profileId))
            {
                result.ProfilePath = profileId;
            }  
            else 
            {
                // Look up profiles folder:
                // If profileId is empty use the last run profile name (or "Default")
                // else use given string
                string key;
                if (String.IsNullOrEmpty(profileId)) {
                    key = ProfileHelper.LastRunProfile ?? "Default";
                } else {
                    key = profileId;
                }
                result.ProfilePath = (String)ProfileHelper.GetProfilesRegKey().GetValue(key, Path.Combine(DefaultProfilesFolder, key));
            }

            // Name always comes from the final folder of the resolved path. A registered path
            // ending in a different folder name therefore gives a Name that differs from the key
            // used to look it up.
            result.Name = new DirectoryInfo(result.ProfilePath).Name;
            return result;
        }

        public static Profile GetFromTemplate(string templateName, string templateDir)
        {
            var result = Instance;
            String destPath = Path.Combine(DefaultProfilesFolder, templateName);

            // The template is copied only when the destination is missing or has no files at its
            // top level. EnumerateFiles here does not search subfolders. Files that already exist
            // are overwritten by the copy.
            if (!Directory.Exists(destPath) || Directory.EnumerateFiles(destPath).Count() == 0)
            {
                // Make sure profile is created before copy (user might hit new job within seconds and we would get directory not exist then)
                Directory.CreateDirectory(destPath);

                // Create folder structure
                if (Directory.Exists(templateDir))
                {
                    // Copy folder structure first, this way we make sure we get all template files (hopefully)
                    foreach (var dirPath in Directory.GetDirectories(templateDir, "*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(dirPath.Replace(templateDir, destPath));

                    // Then copy files
                    foreach (var filePath in Directory.GetFiles(templateDir, "*.*", SearchOption.AllDirectories))
                        File.Copy(filePath, filePath.Replace(templateDir, destPath), true);
                }
            }

            result.ProfilePath = destPath;
            result.Name = templateName;
            // Registering also makes this profile the last run, even when no files were copied.
            result.Register();

            return result;
        }

        public string CurrentJobOfficePath
        {
            get
            {
                // Version folders sit directly under BinPath. A missing CurrentVersion setting
                // gives BinPath\1.0.0.0.
                var version = SettingGet("CurrentVersion");
                if (String.IsNullOrEmpty(version))
                    version = "1.0.0.0";

                return Path.Combine(BinPath, version);
            }
        }

        public string InstalledJobOfficePath
        {
            get
            {
                // Uses the same rule as CurrentJobOfficePath but reads InstalledVersion. The two
                // folders can differ, and NextRequiredSetupVersion reads from this one while
                // RequiredSetupVersion reads from the current one.
                var version = SettingGet("InstalledVersion");

                if (String.IsNullOrEmpty(version))
                    version = "1.0.0.0";

                return Path.Combine(BinPath, version);
            }
        }

        public bool Exists()
        {
            // Checks only that the executable exists in the current version folder. The config
            // file and registration are not checked.
            return File.Exists(Path.Combine(CurrentJobOfficePath, "JobOffice.exe"));
        }

        public Version RequiredSetupVersion
        {
            get
            {
                var version = ProfileHelper.GetRequiredSetupVersion(CurrentJobOfficePath);
                // new Version throws when the returned text is not a dotted number such as
                // 1.2.3.4.
                return version != null ? new Version(version) : null;
            }
        }

        public Version NextRequiredSetupVersion
        {
            get
            {
                var version = ProfileHelper.GetRequiredSetupVersion(InstalledJobOfficePath);
                return version != null ? new Version(version) : null;
            }
        }

        public void Launch()
        {
            string jobofficeExePath = Path.Combine(CurrentJobOfficePath, "JobOffice.exe");

            if (!File.Exists(jobofficeExePath))
                throw new FileNotFoundException(String.Format("Filen {0} finnes ikke.", jobofficeExePath), jobofficeExePath);

            // The profile name is passed as the only command-line argument, quoted so that a name
            // with spaces stays one argument.
            Process.Start(new ProcessStartInfo(jobofficeExePath, "\"" + Name + "\""));
        }

        public void Register()
        {
            // Setting the value again under the same Name replaces the stored path.
            ProfileHelper.GetProfilesRegKey().SetValue(Name, ProfilePath);
            ProfileHelper.LastRunProfile = Name;
        }

        public void Create()
        {
            Create(null);
        }

        public void Create(string environmentID)
        {
            Create(environmentID, true);
        }

        public void Create(string environmentID, bool allowDownload)
        {
            // Copy default config file
            String appLauncherConfigPath = ProfileHelper.AppLauncherPath ?? Application.ExecutablePath;
            // The template config is taken from the folder of the helper's launcher path, or from
            // the running executable's folder when that path is null.
            var appLauncherDir = new FileInfo(appLauncherConfigPath).Directory.FullName;
            Directory.CreateDirectory(Path.Combine(ProfilePath, "Bin"));

            String templateExeConfig = Path.Combine(appLauncherDir, "JobOfficeUpdater.config");
            // ConfigPath depends on ProfilePath and Name being set already, for example by Get or
            // GetFromTemplate.
            String destExeConfig = ConfigPath;

            // Register profile (and set as LastRun, used as default profile if nothing supplied through shortcuts etc)
            Register();

            if (File.Exists(templateExeConfig))
            {
                File.Copy(templateExeConfig, destExeConfig, true);
            }
            
            // This is written after the template copy. Writing it earlier would let the
            // overwriting copy replace the id with the template's contents.
            EnvironmentId = environmentID;

            if (allowDownload)
            {
                // Download JobOffice through Updater.Update
                Updater.Update(null, false, ProfilePath);
            }
            else
            {
                // ProfilePath is an existing directory here, so Get returns this same Instance
                // with Name re-derived from the folder name.
                var p = Get(ProfilePath);
                var currentVersion = ProfileHelper.GetLatestVersionNumber(p);
                // We can't download, so just use the latest available version
                p.InstalledVersion = currentVersion;
                p.CurrentVersion = currentVersion;
            }
        }

        public void Delete()
        {
            // The folder is deleted recursively first. DeleteValue with false does not throw when
            // the name is not registered.
            if (Directory.Exists(ProfilePath))
                Directory.Delete(ProfilePath, true);
            ProfileHelper.GetProfilesRegKey().DeleteValue(Name, false);
        }

        public void RecoverIfInvalid()
        {
            // Two cases lead to a restore: the config file is missing, or opening it throws.
            // Otherwise the file is copied to the backup, so the backup only ever receives a
            // config that opened without error. When there is no backup, nothing changes.
            bool fixConfig = false;
            try
            {
                if (!File.Exists(ConfigPath))
                {
                    // Missing config, recover using backup
                    fixConfig = true;
                }
                else
                {
                    // Just accessing the config will throw an exception if config file is invalid
                    GetConfig();

                    // Backup config settings
                    BackupSettings();
                }
            }
            catch (Exception)
            {
                // If cannot access config file settings through ConfigurationManager, recover using backup
                fixConfig = true;
            }

            if (fixConfig)
                RestoreSettings();
        }

        /// <summary>
        /// A new Configuration is opened on every call, so each setting read or write parses the
        /// file again and sees changes made by other processes.
        /// </summary>
        private Configuration GetConfig()
        {
            // Can safely use OpenExeConfiguration since we access AppSettings only
            if (!String.IsNullOrWhiteSpace(ConfigPath))
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ConfigPath }, ConfigurationUserLevel.None);

            // Reached only when ConfigPath is null or blank. SettingGet then returns its default
            // and SettingSave does nothing.
            return null;
        }
        private String SettingGet(String settingName)
        {
            return SettingGet(settingName, null);
        }
        public String SettingGet(String settingName, String defaultValue)
        {
            var xmlconfig = GetConfig();
            if (xmlconfig != null)
            {
                KeyValueConfigurationElement element = xmlconfig.AppSettings.Settings[settingName];
                // A missing key returns the default. A key that is present with an empty value
                // returns the empty text.
                return element != null ? element.Value : defaultValue;
            }
            return defaultValue;
        }


        public void SettingSave(String settingName, String value)
        {
            var xmlconfig = GetConfig();
            if (xmlconfig != null)
            {
                KeyValueConfigurationElement element = xmlconfig.AppSettings.Settings[settingName];
                if (element == null)
                {
                    // Add new
                    xmlconfig.AppSettings.Settings.Add(settingName, value);
                }
                else
                {
                    // Update existing
                    element.Value = value;
                }
                // Save and refresh application setting cache
                xmlconfig.Save(ConfigurationSaveMode.Full);
                // The save is written before the section is refreshed, so later reads through
                // ConfigurationManager do not keep an outdated appSettings cache.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private void BackupSettings()
        {
            var config = new FileInfo(ConfigPath);
            if (config.Exists)
            {
                // The backup path is <profile folder>\Backup\<Name>.Config. RestoreSettings builds
                // the same path, so both methods must change together.
                var backup = new FileInfo(System.IO.Path.Combine(config.DirectoryName, "Backup", config.Name));
                if (!Directory.Exists(backup.DirectoryName))
                    Directory.CreateDirectory(backup.DirectoryName);
                File.Copy(config.FullName, backup.FullName, true);
            }
        }

        private void RestoreSettings()
        {
            var config = new FileInfo(ConfigPath);
            var backup = new FileInfo(System.IO.Path.Combine(config.DirectoryName, "Backup", config.Name));
            // The restore overwrites the current config even when it exists but cannot be read.
            if (backup.Exists)
            {
                File.Copy(backup.FullName, config.FullName, true);
            }
        }
    }
    
}
