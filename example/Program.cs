using System;

namespace ZennoVan.Common.VersionUpdater.Example
{
    /// <summary>
    /// Does the launcher's part: finds the profile named by the argument (a name or a folder; none
    /// gives the last-run profile), creates it when needed, and starts its current version.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var profile = Profile.Get(args.Length > 0 ? args[0] : null);
            if (!profile.IsValidProfile)
                profile.Create();

            profile.RecoverIfInvalid();
            Console.WriteLine("Profil: {0}", profile.Name);
            Console.WriteLine("Mappe: {0}", profile.ProfilePath);
            Console.WriteLine("Versjon: {0}", profile.CurrentVersion);
            Console.WriteLine("Krever oppsett: {0}", profile.RequiredSetupVersion);
            profile.Launch();
        }
    }
}
