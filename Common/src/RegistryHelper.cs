/*
 * Reads and writes string settings under HKEY_CURRENT_USER\Software\appName. A missing key or
 * value reads as the given default, and saving creates the key if needed.
 */
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// 设置以字符串保存在 HKEY_CURRENT_USER\Software\程序名 下
    /// </summary>
    public static class RegistryHelper
    {
        public static string ReadSettings(string appName, string key, string defaultValue)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\" + appName))
            {
                return regKey?.GetValue(key)?.ToString() ?? defaultValue;
            }
        }

        public static void SaveSettings(string appName, string key, string value)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(@"Software\" + appName))
            {
                // A null value is stored as an empty string, because RegistryKey.SetValue throws
                // on null.
                regKey.SetValue(key, value ?? "");
            }
        }
    }
}
