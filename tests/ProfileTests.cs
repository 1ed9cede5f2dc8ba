/*
 * Exercises Profile, ProfileHelper and Updater against the current-user registry and real folders.
 * The areas covered are finding profiles by folder, name, last-run value or startup path; creating
 * them from a template folder, a launcher config template or zip packages; settings and their
 * registry overrides; version folders and setup needs; and launching, deleting and recovering
 * configs. Snapshots taken in the field initializers mark what existed before a test. Helpers
 * build valid profiles, minimal appSettings files and packages whose config names their own
 * version as the required setup version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace ZennoVan.Common.VersionUpdater.Tests
{
    /// <summary>
    /// Each test works in its own temp folder with unique profile names. The registry values it
    /// adds are removed and LastRunProfile is put back when it ends.
    /// </summary>
    public class ProfileTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix keeps runs from sharing a folder; Dispose deletes it recursively at the
        /// end.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "profiletests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// If this is null the value was absent, so Dispose writes nothing back and the added value
        /// is instead deleted with the others.
        /// </summary>
        readonly string _lastRun = ProfileHelper.LastRunProfile;
        /// <summary>
        /// Value names present before the test; any name not in these arrays counts as added by it.
        /// </summary>
        readonly string[] _programValues = ProfileHelper.GetJobOfficeRegKey().GetValueNames();
        readonly string[] _profileValues = ProfileHelper.GetProfilesRegKey().GetValueNames();
        /// <summary>
        /// Names handed out by UniqueName, whose folders under the default profiles folder Dispose
        /// deletes, because profiles created by name are placed there.
        /// </summary>
        readonly List<string> _names = new List<string>();

        public void Dispose()
        {
            // Restoring afterwards is sound: a LastRunProfile that existed before is in the
            // snapshot, so the removal never deletes it.
            RemoveAddedValues(ProfileHelper.GetJobOfficeRegKey(), _programValues);
            RemoveAddedValues(ProfileHelper.GetProfilesRegKey(), _profileValues);
            if (_lastRun != null)
                ProfileHelper.LastRunProfile = _lastRun;
            // The temp root is appended last, and folders that were never created are skipped.
            foreach (var folder in _names.Select(name => Path.Combine(Profile.DefaultProfilesFolder, name)).Append(_root))
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        static void RemoveAddedValues(RegistryKey key, string[] before)
        {
            // Except compares names only, so values that existed before and were changed keep
            // their new data.
            foreach (var name in key.GetValueNames().Except(before))
                key.DeleteValue(name);
        }

        string UniqueName()
        {
            // Recording the name lets Dispose remove the matching folder under the default
            // profiles folder.
            _names.Add("Test" + Guid.NewGuid().ToString("N"));
            return _names.Last();
        }

        // A valid profile: its Bin folder and a config file.
        Profile MakeProfile(string name)
        {
            var folder = Path.Combine(_root, name);
            Directory.CreateDirectory(Path.Combine(folder, "Bin"));
            var profile = Profile.Get(folder);
            // Saving a setting writes the config file, which together with Bin makes the profile
            // valid.
            profile.OrgNo = "1";
            return profile;
        }

        static string Config(string key, string value)
        {
            // Key and value are concatenated unescaped, so they must contain no quotes or angle
            // brackets.
            return "<configuration><appSettings><add key=\"" + key + "\" value=\"" + value + "\" /></appSettings></configuration>";
        }

        static void MakePackage(string downloads, string version)
        {
            Directory.CreateDirectory(downloads);
            using (var zip = ZipFile.Open(Path.Combine(downloads, version + ".zip"), ZipArchiveMode.Create))
            {
                // The package holds three entries: a config with the version as
                // RequiredSetupVersion, a "lib/" folder entry with an empty name, and an empty
                // file inside it. These cover both branches of the extraction loop.
                using (var writer = new StreamWriter(zip.CreateEntry("JobOffice.exe.config").Open()))
                    writer.Write(Config("RequiredSetupVersion", version));
                zip.CreateEntry("lib/");
                zip.CreateEntry("lib/a.dll").Open().Close();
            }
        }

        // Points the launcher at a folder whose config template holds the given setting.
        void MakeLauncherTemplate(string key, string value)
        {
            var launcher = Path.Combine(_root, "Launcher");
            Directory.CreateDirectory(launcher);
            File.WriteAllText(Path.Combine(launcher, "JobOfficeUpdater.config"), Config(key, value));
            // Creation tests show Profile.Create reading JobOfficeUpdater.config from the folder
            // of this registered executable path.
            ProfileHelper.GetJobOfficeRegKey().SetValue("AppLauncherPath", Path.Combine(launcher, "Launcher.exe"));
        }

        [Fact]
        public void GetFindsProfileByFolderRegisteredNameDefaultFolderOrLastRun()
        {
            var folder = MakeProfile("ByFolder").ProfilePath;
            // A folder argument names the profile after the folder's last segment.
            Assert.Equal("ByFolder", Profile.Get(folder).Name);
            // Instance holds the profile returned by the latest Get.
            Assert.True(Profile.Instance.IsValidProfile);

            var name = UniqueName();
            // An unregistered name maps to a folder of that name under the default profiles
            // folder; nothing exists there yet, so the profile is invalid.
            Assert.Equal(Path.Combine(Profile.DefaultProfilesFolder, name), Profile.Get(name).ProfilePath);
            Assert.False(Profile.Instance.IsValidProfile);
            Assert.False(Profile.IsRegistered(name));

            ProfileHelper.GetProfilesRegKey().SetValue(name, folder);
            Assert.True(Profile.IsRegistered(name));
            // Once registered, the name resolves to the ByFolder folder, and the profile takes its
            // name from that folder, not from the registry value name.
            Assert.Equal(folder, Profile.Get(name).ProfilePath);
            Assert.Equal("ByFolder", Profile.Instance.Name);

            ProfileHelper.LastRunProfile = name;
            // A null argument falls back to LastRunProfile, which is then resolved as a registered
            // name.
            Assert.Equal(folder, Profile.Get(null).ProfilePath);
            ProfileHelper.GetJobOfficeRegKey().DeleteValue("LastRunProfile");
            // With no LastRunProfile left, an empty argument gives the profile named Default.
            Assert.Equal("Default", Profile.Get("").Name);
        }

        [Fact]
        public void ProfileWithoutConfigIsNotValid()
        {
            var folder = Path.Combine(_root, "NoConfig");
            Directory.CreateDirectory(Path.Combine(folder, "Bin"));
            // A Bin folder alone is not enough without the config file.
            Assert.False(Profile.Get(folder).IsValidProfile);
        }

        [Fact]
        public void GetByStartupPathFindsTheProfileTwoLevelsUp()
        {
            var folder = MakeProfile("Running").ProfilePath;
            var versionFolder = Path.Combine(folder, "Bin", "2.0.0.0");
            Directory.CreateDirectory(versionFolder);
            Profile.Get(_root);
            Assert.Equal(folder, Profile.GetByStartupPath(versionFolder).ProfilePath);
        }

        [Fact]
        public void GetByStartupPathFallsBackToTheRegisteredProfileWhoseBinPathHoldsTheFolder()
        {
            var name = UniqueName();
            var profile = MakeProfile(name);
            var sharedBin = Path.Combine(_root, "Shared", "Bin");
            // The BinPath setting moves binaries out of the profile folder. Two levels above the
            // version folder is then _root\Shared, so the lookup has to search registered profiles
            // instead.
            profile.SettingSave("BinPath", sharedBin);
            profile.Register();
            var versionFolder = Path.Combine(sharedBin, "2.0.0.0");
            Directory.CreateDirectory(versionFolder);
            Assert.Equal(name, Profile.GetByStartupPath(versionFolder).Name);

            // With no match the first attempt is kept.
            var stray = Path.Combine(_root, "Stray", "Bin", "1.0");
            Directory.CreateDirectory(stray);
            // Stray is not registered anywhere, so the two-levels-up guess, _root\Stray, is
            // returned even though it holds no config.
            Assert.Equal(Path.Combine(_root, "Stray"), Profile.GetByStartupPath(stray).ProfilePath);
        }

        [Fact]
        public void GetFromTemplateCopiesTheTreeRegistersAndLeavesExistingContentAlone()
        {
            var template = Path.Combine(_root, "Template");
            Directory.CreateDirectory(Path.Combine(template, "Bin", "Empty"));
            File.WriteAllText(Path.Combine(template, "a.txt"), "template");
            var name = UniqueName();
            var copy = Path.Combine(Profile.DefaultProfilesFolder, name, "a.txt");

            // The profile is created under the default profiles folder, with empty template
            // folders such as Bin\Empty copied as well.
            Assert.Equal(name, Profile.GetFromTemplate(name, template).Name);
            Assert.True(Directory.Exists(Path.Combine(Profile.DefaultProfilesFolder, name, "Bin", "Empty")));
            Assert.Equal("template", File.ReadAllText(copy));
            Assert.True(Profile.IsRegistered(name));
            Assert.Equal(name, ProfileHelper.LastRunProfile);

            File.WriteAllText(copy, "own");
            // A second call over an existing copy leaves the changed file as it is.
            Profile.GetFromTemplate(name, template);
            Assert.Equal("own", File.ReadAllText(copy));
        }

        [Fact]
        public void CreateWithoutDownloadUsesTheTemplateConfigAndTheLatestVersionInBin()
        {
            MakeLauncherTemplate("OrgNo", "42");
            var folder = Path.Combine(_root, UniqueName());
            foreach (var version in new[] { "9.0.0.0", "10.0.0.0", "Logs" })
                Directory.CreateDirectory(Path.Combine(folder, "Bin", version));
            var profile = Profile.Get(folder);

            profile.Create("env-1", false);
            Assert.True(profile.IsValidProfile);
            Assert.True(Profile.IsRegistered(profile.Name));
            Assert.Equal("42", profile.OrgNo);
            Assert.Equal("env-1", profile.EnvironmentId);
            Assert.Equal("10.0.0.0", profile.InstalledVersion);
            Assert.Equal("10.0.0.0", profile.CurrentVersion);

            // With no launcher path registered the template is taken from the startup folder.
            ProfileHelper.GetJobOfficeRegKey().DeleteValue("AppLauncherPath");
            // This is the test host's own folder. The file is deleted in finally so it cannot
            // affect other tests.
            var template = Path.Combine(Application.StartupPath, "JobOfficeUpdater.config");
            File.WriteAllText(template, Config("OrgNo", "43"));
            try
            {
                profile = Profile.Get(Path.Combine(_root, UniqueName()));
                profile.Create("env-1", false);
                Assert.Equal("43", profile.OrgNo);
            }
            finally
            {
                File.Delete(template);
            }
        }

        [Fact]
        public void CreateInstallsTheHighestPackageWithProgressInTheWindow()
        {
            var downloads = Path.Combine(_root, "Downloads");
            MakePackage(downloads, "9.0.0.0");
            MakePackage(downloads, "10.0.0.0");
            MakeLauncherTemplate("DownloadLocation", downloads);
            var profile = Profile.Get(Path.Combine(_root, UniqueName()));
            var percent = -1;
            // The handler reads the bar as the window closes, capturing the last percent. With
            // three entries the steps are 1*100/3 = 33, then 66, then 3*100/3 = 100.
            AppStarter.SetFormCloseHandler((sender, e) => percent = ((ProgressBar)((Form)sender).Controls.Find("ultraProgressBar1", true)[0]).Value);

            profile.Create("env-2");
            Assert.Equal("10.0.0.0", profile.CurrentVersion);
            Assert.True(File.Exists(Path.Combine(profile.BinPath, "10.0.0.0", "lib", "a.dll")));
            // Only the highest package in the download folder is installed.
            Assert.False(Directory.Exists(Path.Combine(profile.BinPath, "9.0.0.0")));
            Assert.Equal(100, percent);
            Assert.False(AppStarter.IsInstanciated());
        }

        [Fact]
        public void UpdateInstallsTheGivenVersionAndKeepsTheCurrentOne()
        {
            var profile = MakeProfile("Updated");
            var downloads = Path.Combine(_root, "Downloads");
            MakePackage(downloads, "1.0.0.0");
            MakePackage(downloads, "2.0.0.0");
            profile.DownloadLocation = downloads;
            profile.CurrentVersion = "1.0.0.0";

            Updater.Update("2.0.0.0", true, profile.ProfilePath);
            Assert.Equal("2.0.0.0", profile.InstalledVersion);
            Assert.Equal("1.0.0.0", profile.CurrentVersion);
            Assert.Equal(new Version(2, 0, 0, 0), profile.NextRequiredSetupVersion);
            Assert.False(AppStarter.IsInstanciated());
            // A version with no package fails when its zip is opened, and ZipFile.OpenRead throws
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Updater.Update("3.0.0.0", true, profile.ProfilePath));
        }

        [Fact]
        public void SettingsAreKeptInTheProfileConfigWithDefaults()
        {
            var profile = MakeProfile("Settings");
            Assert.Equal(Path.Combine(profile.ProfilePath, "Settings.Config"), profile.ConfigPath);
            // The defaults are a CleanUpDays of 30, Bin inside the profile folder, and a shared
            // Downloads folder for the download location.
            Assert.Equal(30, profile.CleanUpDays);
            Assert.Equal(Path.Combine(profile.ProfilePath, "Bin"), profile.BinPath);
            Assert.EndsWith(@"Qualeria\JobOffice\Downloads", profile.DownloadLocation);

            profile.CleanUpDays = 7;
            profile.UserBackupDisabled = true;
            profile.SettingSave("Custom", "x");
            // Each save writes through to the config file at once.
            Assert.Contains("Custom", File.ReadAllText(profile.ConfigPath));
            Assert.Equal(7, profile.CleanUpDays);
            Assert.True(profile.UserBackupDisabled);
            Assert.False(profile.UpgradeBackupDisabled);
            Assert.Equal("x", profile.SettingGet("Custom", null));
            Assert.Equal("d", profile.SettingGet("Missing", "d"));

            // With no config path the defaults are returned.
            profile.ProfilePath = null;
            Assert.Equal(30, profile.CleanUpDays);
        }

        [Fact]
        public void RegistryOverridesDownloadLocationAndBinPathOfEveryProfile()
        {
            var profile = MakeProfile("Overridden");
            profile.DownloadLocation = "/own/downloads";
            profile.SettingSave("BinPath", "/own/bin");
            Assert.Equal("/own/downloads", profile.DownloadLocation);
            Assert.Equal("/own/bin", profile.BinPath);

            // These program-key values take precedence over the profile's own settings. Dispose
            // deletes them because the snapshot did not contain them.
            ProfileHelper.GetJobOfficeRegKey().SetValue("DownloadPath", "/shared/downloads");
            ProfileHelper.GetJobOfficeRegKey().SetValue("BinPath", "/shared/bin");
            Assert.Equal("/shared/downloads", profile.DownloadLocation);
            Assert.Equal("/shared/bin", profile.BinPath);
        }

        [Fact]
        public void VersionFoldersAndSetupNeeds()
        {
            var profile = MakeProfile("Versions");
            var bin = profile.BinPath;
            Assert.Equal(Path.Combine(bin, "1.0.0.0"), profile.CurrentJobOfficePath);
            Assert.Equal(Path.Combine(bin, "1.0.0.0"), profile.InstalledJobOfficePath);
            Assert.False(profile.Exists());
            Assert.Null(profile.RequiredSetupVersion);

            profile.CurrentVersion = "2.0.0.0";
            var current = Path.Combine(bin, "2.0.0.0");
            Directory.CreateDirectory(current);
            File.WriteAllText(Path.Combine(current, "JobOffice.exe"), "");
            File.WriteAllText(Path.Combine(current, "JobOffice.exe.config"), Config("RequiredSetupVersion", "2.1"));
            // Exists becomes true once the current version folder holds the executable.
            Assert.True(profile.Exists());
            // "2.1" parses as a two-part Version, so it equals Version(2, 1) and not 2.1.0.0.
            Assert.Equal(new Version(2, 1), profile.RequiredSetupVersion);
            Assert.Null(profile.NextRequiredSetupVersion);
            // Setup files are expected as <version>.exe under DownloadLocation\SetupVersions.
            Assert.Equal(Path.Combine(profile.DownloadLocation, @"SetupVersions\2.1.exe"), profile.GetSetupFileLocation("2.1"));
        }

        [Fact]
        public void LaunchStartsTheCurrentVersionWithTheProfileName()
        {
            var profile = MakeProfile("Launched profile");
            // The executable is missing from the current version folder, so Launch throws.
            Assert.Throws<FileNotFoundException>(() => profile.Launch());

            // A shell script stands in for the program here; it writes its argument beside itself.
            var exe = Path.Combine(profile.CurrentJobOfficePath, "JobOffice.exe");
            Directory.CreateDirectory(profile.CurrentJobOfficePath);
            // The script writes to a temp file and then renames it, so the poll below never sees a
            // half-written .args file.
            File.WriteAllText(exe, "#!/bin/sh\necho \"$1\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
            // The executable bit is required for the system to run the script directly.
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            profile.Launch();
            // Launch returns without waiting for the process, so this polls up to 100 times at 100
            // ms, about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(exe + ".args"); i++)
                Thread.Sleep(100);
            // The name arrives as a single first argument despite its space.
            Assert.Equal("Launched profile\n", File.ReadAllText(exe + ".args"));
        }

        [Fact]
        public void DeleteRemovesTheFolderAndTheRegistration()
        {
            var name = UniqueName();
            var profile = MakeProfile(name);
            profile.Register();
            // Both the folder under _root and the registry value are removed.
            profile.Delete();
            Assert.False(Directory.Exists(Path.Combine(_root, name)));
            Assert.False(Profile.IsRegistered(name));
        }

        [Fact]
        public void RecoverIfInvalidBacksUpAReadableConfigAndRestoresABrokenOrMissingOne()
        {
            var profile = MakeProfile("Recovered");
            profile.OrgNo = "7";
            // A readable config is copied to Backup\<profile name>.Config.
            profile.RecoverIfInvalid();
            Assert.True(File.Exists(Path.Combine(profile.ProfilePath, "Backup", "Recovered.Config")));

            File.WriteAllText(profile.ConfigPath, "<configuration><broken");
            // The broken file is replaced from that backup, so OrgNo reads 7 again.
            profile.RecoverIfInvalid();
            Assert.Equal("7", profile.OrgNo);

            File.Delete(profile.ConfigPath);
            // A missing config is restored from the same backup.
            profile.RecoverIfInvalid();
            Assert.Equal("7", profile.OrgNo);
        }

        [Fact]
        public void RecoverIfInvalidLeavesAMissingConfigWithoutBackupAlone()
        {
            var profile = MakeProfile("NoBackup");
            File.Delete(profile.ConfigPath);
            profile.RecoverIfInvalid();
            // With no backup there is nothing to restore, so the config stays absent.
            Assert.False(File.Exists(profile.ConfigPath));
        }
    }
}
