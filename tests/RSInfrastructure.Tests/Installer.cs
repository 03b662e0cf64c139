using System.IO;
using BelneLia.Artemis.RSInfrastructure;
using Microsoft.Win32;

namespace RSInfrastructure.Tests
{
    /// <summary>
    /// Writes the install folders as the installer does on Windows: the folder of the built library,
    /// which holds rom.config and the plug-ins, is ExeDir. Also finds the test data beside it.
    /// </summary>
    internal static class Installer
    {
        public static readonly string ExeDir = Path.GetDirectoryName(typeof(ROMData).Assembly.Location);
        public static readonly string ModelDir = Path.Combine(ExeDir, "models");

        public static string Register()
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\BelneLia\HYPlan\" + RSUtility.GetVersion();
            Registry.SetValue(key, "ExeDir", ExeDir);
            Registry.SetValue(key, "ModelDir", ModelDir);
            return ExeDir;
        }

        public static string Data(string name)
        {
            return Path.Combine(ExeDir, "Data", name);
        }
    }
}
