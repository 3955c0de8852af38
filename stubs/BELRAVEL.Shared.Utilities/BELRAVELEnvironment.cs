// Stand-in for the maker's shared utilities library (BELRAVEL.Shared.Utilities), which can't be had.
using Microsoft.Win32;

namespace BELRAVEL.Shared.Utilities
{
    /// <summary>
    /// The installed versions of the product, as they are registered under
    /// HKEY_LOCAL_MACHINE\SOFTWARE\BELRAVEL. A missing key or value reads as an empty string.
    /// </summary>
    public static class BELRAVELEnvironment
    {
        private const string ProductKey = @"SOFTWARE\BELRAVEL";

        public static string CurrentATProductPreFix
        {
            get { return ReadValue(ProductKey, "CurrentATProductPrefix"); }
        }

        public static string GetABEATProductVersion(string prefix)
        {
            return ReadValue(ProductKey + @"\" + prefix, "Version");
        }

        private static string ReadValue(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key == null ? string.Empty : (key.GetValue(valueName) as string ?? string.Empty);
            }
        }
    }
}
