// Stand-in for the maker's installation registry library (LANNOLOR.DHIfl): the installation folder is the
// app setting "InstallationRoot" when the program's config file has one, else the folder of the program's libraries.
namespace LANNOLOR.DHIfl
{
    using System.Configuration;
    using System.IO;

    /// <summary>Where the program is installed.</summary>
    public static class LANNOLORConfigFiles
    {
        /// <summary>The installation root folder.</summary>
        public static string GetInstallationRoot()
        {
            var root = ConfigurationManager.AppSettings["InstallationRoot"];
            return string.IsNullOrEmpty(root) ? Path.GetDirectoryName(typeof(LANNOLORConfigFiles).Assembly.Location) : root;
        }
    }

    public static class LANNOLORImportBase
    {
        /// <summary>The current installation root, and the previous one (app setting "LastInstallationRoot"; null if none).</summary>
        public static void ReadInstallationRoot(out string nowPath, out string lastPath)
        {
            nowPath = LANNOLORConfigFiles.GetInstallationRoot();
            lastPath = ConfigurationManager.AppSettings["LastInstallationRoot"];
        }
    }
}
