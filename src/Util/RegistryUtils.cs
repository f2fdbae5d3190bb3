using System;
using Microsoft.Win32;

namespace CxAudioSvc.Util
{
    public static class RegistryUtils
    {
        // Reads the DWORD into the enum T; a missing key or value leaves value untouched.
        public static void Read<T>(RegistryHive hive, string key, string name, ref T value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.OpenSubKey(key))
            {
                object data = subKey == null ? null : subKey.GetValue(name);
                if (data != null)
                    value = (T)Enum.ToObject(typeof(T), Convert.ToInt32(data));
            }
        }

        // Writes a DWORD, creating the key as needed.
        public static void Write(RegistryHive hive, string key, string name, int value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.CreateSubKey(key))
            {
                subKey.SetValue(name, value, RegistryValueKind.DWord);
            }
        }
    }
}
