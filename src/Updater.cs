using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ZennoVan.Common.VersionUpdater
{
    public static class Updater
    {
        /// <summary>
        /// Extracts &lt;DownloadLocation&gt;\&lt;version&gt;.zip into &lt;BinPath&gt;\&lt;version&gt; and
        /// records it as the installed version, and as the current one when the profile has none.
        /// A null version takes the highest package in the download location. Unless silent, the
        /// status window shows the progress.
        /// </summary>
        public static void Update(string version, bool silent, string profilePath)
        {
            var profile = Profile.Get(profilePath);
            var downloadLocation = profile.DownloadLocation;
            if (version == null && Directory.Exists(downloadLocation))
                version = ProfileHelper.HighestVersion(Directory.GetFiles(downloadLocation, "*.zip").Select(Path.GetFileNameWithoutExtension));

            using (var package = ZipFile.OpenRead(Path.Combine(downloadLocation, version + ".zip")))
            {
                var versionPath = Path.Combine(profile.BinPath, version);
                try
                {
                    if (!silent)
                    {
                        AppStarter.SetVisible(true);
                        AppStarter.StatusText = String.Format("Installerer versjon {0} ...", version);
                        AppStarter.ProgressVisible = true;
                    }

                    var entries = package.Entries;
                    for (int i = 0; i < entries.Count; i++)
                    {
                        var destination = Path.Combine(versionPath, entries[i].FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        // Folder entries have an empty name and need only the folder.
                        if (entries[i].Name.Length > 0)
                            entries[i].ExtractToFile(destination, true);

                        if (!silent)
                            AppStarter.OnProgressEvent(package, entries[i].FullName, (i + 1) * 100 / entries.Count);
                    }
                }
                finally
                {
                    if (!silent)
                        AppStarter.CloseForm();
                }
            }

            profile.InstalledVersion = version;
            if (String.IsNullOrEmpty(profile.CurrentVersion))
                profile.CurrentVersion = version;
        }
    }
}
