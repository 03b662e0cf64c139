/*
 * Looks up installation directories stored as registry values under HKEY_LOCAL_MACHINE, in a key
 * whose last part is the entry assembly's major.minor version. Each Get method passes one value
 * name to GetDir. GetDir uses the Wow6432Node key when a 32-bit process runs on a 64-bit system.
 */
using System;
using Microsoft.Win32;
using System.Reflection;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class RSUtility
    {
        readonly string ARTEMIS_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\BelneLia\HYPlan\" + GetVersion();
        readonly string ARTEMIS_KEY_WOW6432 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\BelneLia\HYPlan\" + GetVersion();

        public string GetExeDir()
        {
            return GetDir("ExeDir");
        }

        public string GetModelDir()
        {
            return GetDir("ModelDir");
        }

        public string GetWorkingDir()
        {
            return GetDir("WorkingDir");
        }

        public string GetIQDir()
        {
            return GetDir("IQDir");
        }

        public static String GetVersion()
        {
            String major = Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
            String minor = Assembly.GetEntryAssembly().GetName().Version.Minor.ToString();
            return major +"."+ minor;
        }

        private String GetDir(String dir)
        {
            string keyToUse = ARTEMIS_KEY;
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                keyToUse = ARTEMIS_KEY_WOW6432;
            }
            // Registry.GetValue returns null when the key or value is absent, and ToString then
            // throws a NullReferenceException.
            return Registry.GetValue(keyToUse, dir, null).ToString();
        }
    }
}
