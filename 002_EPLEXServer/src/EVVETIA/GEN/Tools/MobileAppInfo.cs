/*
 * Reports the folder and the version of the assembly that runs this code, and both properties
 * recompute on every read. The folder comes from the manifest module's full path, and the version
 * is the assembly version as text.
 */
using System;
using System.IO;
using System.Reflection;

namespace EVVETIA.GEN.Tools
{
    static class MobileAppInfo
    {
        static private string GetAppPath()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var exeLocation = assembly.ManifestModule.FullyQualifiedName;
            var exeFolder = Path.GetDirectoryName(exeLocation);

            return exeFolder;
        }

        private static string GetAppVersion()
        {
            string strResult = Convert.ToString(Assembly.GetExecutingAssembly().GetName().Version);
            return strResult;
        }
        public static string AppPath { get { return GetAppPath(); } }
        public static string AppVersion { get { return GetAppVersion(); } }
    }
}
