/*
 * Pairs an app's display name with its package name; both default to empty.
 */
namespace ZalveLix.Models
{
    public class AppPackageModel
    {
        public string AppName { get; set; } = "";
        public string PackageName { get; set; } = "";
    }
}
