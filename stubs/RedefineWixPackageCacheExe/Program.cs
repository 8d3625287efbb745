// Stand-in for the outside helper RedefineWixPackageCacheExe.exe that the package cache page runs
// (elevated) from WixInstallBA's folder: it saves the folder given as its one argument as Burn's
// package cache location, the PackageCache value of Software\Policies\WiX\Burn in HKLM and in
// HKCU, and exits with the codes of RedefineWixPackageCacheUserControl.Error.
using System;
using Microsoft.Win32;

namespace RedefineWixPackageCacheExe
{
    static class Program
    {
        const string PolicyKeyName = @"Software\Policies\WiX\Burn";
        const string PackageCacheValueName = "PackageCache";

        const int SUCCESS = 0;
        const int HKLM_FAILED = 1;
        const int HKCU_FAILED = 2;
        const int HKLM_ALREADY_AVAILABLE = 3;
        const int HKCU_ALREADY_AVAILABLE = 4;
        const int DELETED_BOTH_REG = 5;

        /// <summary>
        /// A location already in HKLM is kept. HKLM is written first; when HKCU then fails, the
        /// value written to HKLM is removed again, so that neither hive holds half a setting.
        /// </summary>
        static int Main(string[] args)
        {
            string packageCache = args[0];
            if (IsDefined(Registry.LocalMachine))
            {
                return HKLM_ALREADY_AVAILABLE;
            }
            if (!Write(Registry.LocalMachine, packageCache))
            {
                return HKLM_FAILED;
            }
            if (IsDefined(Registry.CurrentUser))
            {
                return HKCU_ALREADY_AVAILABLE;
            }
            if (Write(Registry.CurrentUser, packageCache))
            {
                return SUCCESS;
            }
            return Delete(Registry.LocalMachine) ? DELETED_BOTH_REG : HKCU_FAILED;
        }

        static bool IsDefined(RegistryKey root)
        {
            using (RegistryKey policyKey = root.OpenSubKey(PolicyKeyName, false))
            {
                return policyKey != null && !string.IsNullOrEmpty(policyKey.GetValue(PackageCacheValueName) as string);
            }
        }

        static bool Write(RegistryKey root, string packageCache)
        {
            try
            {
                using (RegistryKey policyKey = root.CreateSubKey(PolicyKeyName))
                {
                    policyKey.SetValue(PackageCacheValueName, packageCache, RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return false;
            }
        }

        static bool Delete(RegistryKey root)
        {
            try
            {
                using (RegistryKey policyKey = root.OpenSubKey(PolicyKeyName, true))
                {
                    policyKey?.DeleteValue(PackageCacheValueName, false);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return false;
            }
        }
    }
}
