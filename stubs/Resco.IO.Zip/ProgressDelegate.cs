// Stand-in for the zip library whose progress delegate the status window uses. No registry serves
// that library, and the project reads zip files with System.IO.Compression, so this assembly holds
// the delegate alone.
namespace Resco.IO.Zip
{
    public delegate void ProgressDelegate(object sender, string fileName, int percent);
}
