using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MinervaEntities
{
    /// <summary>
    /// Helper class to read and write the 32 and 64 bit registry views
    /// </summary>
    public static class RegistryWOW6432
    {
        /// <summary>
        /// Defines the key we are requesting, as 32 or 64bit
        /// </summary>
        public enum RegSAM
        {
            //https://msdn.microsoft.com/en-us/library/windows/desktop/ms724878(v=vs.85).aspx
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200, //read or write in the 32bit hive
            WOW64_64Key = 0x00000100,	//read or write in the 64 bit hive
            WOW64_Res = 0x00000300,     //if running on a 32bit OS, open 32 bit hive. access to 64 just fails silently
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }

        /// <summary>
        /// A class to hold the two basic Hives we use.
        /// </summary>
        public static class RegHive
        {
            public static UIntPtr MY_HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
            public static UIntPtr MY_HKEY_CURRENT_USER = new UIntPtr(0x80000001);
        }

        /// <summary>
        /// Importing Advapi32 dll. We need to work with the Registry finally
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey,
                                uint ulOptions, int samDesired, out UIntPtr phkResult);

        [DllImport("Advapi32.dll")]
        private static extern uint RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern uint RegQueryValueEx(UIntPtr hKey, string lpValueName,
                                        int lpReserved, ref RegistryValueKind lpType,
                                        IntPtr lpData, ref int lpcbData);

        [DllImport("advapi32.dll")]
        public static extern int RegSetValueEx(UIntPtr hKey, string lpValueName, int lpReserved, uint lpType, string lpData, uint lpcbData);
        //simplified versions without using RegSAM enum
        /// <summary>
        /// Simple version for getting a 64bit object from the registry
        /// </summary>
        /// <param name="inHive">The hive, i.e. RegHive. MY_HKEY_LOCAL_MACHINE</param>
        /// <param name="inKeyName">The key as a string, i.e. "SOFTWARE\\TEST"</param>
        /// <param name="inPropertyName">The property in the key, i.e. "test_value"</param>
        /// <returns>the value stored in the key</returns>
        public static object GetRegKey64(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            // This overload always reads the 64-bit view.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_64Key, inPropertyName);
        }

        /// <summary>
        /// Simple version for getting a 32bit object from the registry
        /// </summary>
        /// <param name="inHive">The hive, i.e. RegHive. MY_HKEY_LOCAL_MACHINE</param>
        /// <param name="inKeyName">The key as a string, i.e. "SOFTWARE\\TEST"</param>
        /// <param name="inPropertyName">The property in the key, i.e. "test_value"</param>
        /// <returns>the value stored in the key</returns>
        public static object GetRegKey32(UIntPtr inHive, string inKeyName, string inPropertyName)
        {
            // This overload selects the 32-bit view by passing WOW64_32Key to the same worker
            // method; the worker's name does not limit it to 64 bits.
            return GetRegKey64(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName);
        }

        /// <summary>
        /// Set a location in the 32 bit registry
        /// </summary>
        /// <param name="inHive">The hive, i.e. RegHive. MY_HKEY_LOCAL_MACHINE</param>
        /// <param name="inKeyName">The key as a string, i.e. "SOFTWARE\\TEST"</param>
        /// <param name="inPropertyName">The property in the key, i.e. "test_value"</param>
        /// <param name="inValue">The value to set as a string</param>
        /// <returns>true/false for success</returns>
        public static bool SetRegKey32(UIntPtr inHive, string inKeyName, string inPropertyName, string inValue)
        {
            // This method writes the 32-bit view through the same worker used for 64-bit writes.
            return SetRegKey64(inHive, inKeyName, RegSAM.WOW64_32Key, inPropertyName, inValue);
        }

        /// <summary>
        /// Reads the 32 or 64bit registry and returns a typed object
        /// </summary>
        /// <param name="inHive">The hive, i.e. RegHive. MY_HKEY_LOCAL_MACHINE</param>
        /// <param name="inKeyName">The key as a string, i.e. "SOFTWARE\\TEST"</param>
        /// <param name="in32or64key">RegSAM.WOW64_32Key or RegSAM.WOW64_64Key</param>
        /// <param name="inPropertyName">The property in the key, i.e. "test_value"</param>
        /// <returns>the value stored in the key</returns>
        public static object GetRegKey64(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName)
        {
            UIntPtr hKey = UIntPtr.Zero;
            IntPtr pResultData = IntPtr.Zero;

            try
            {
                // Opens with only query rights plus the view flag. For example, QueryValue |
                // WOW64_64Key gives 0x1 | 0x100 = 0x101. A result of 0 means success; any other
                // result skips the read and falls through to returning String.Empty.
                if (RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.QueryValue | (int)in32or64key, out hKey) == 0)
                {
                    int inSize = 0;
                    //check first for the type and size, then we get the value.
                    RegistryValueKind rValueType = RegistryValueKind.Unknown;
                    // This first call passes a null buffer, so it only fills in the value's type
                    // and the byte size needed. That size is then used to allocate the exact
                    // buffer for the second call.
                    uint returnValue = RegQueryValueEx(hKey, inPropertyName, 0, ref rValueType, IntPtr.Zero, ref inSize);

                    // A size of 0 covers both a missing value and an empty one. Both return
                    // String.Empty without allocating.
                    if (inSize != 0)
                    {
                        // This unmanaged buffer must be released with FreeHGlobal, which the
                        // finally block does on every exit path, including the returns inside the
                        // switch.
                        pResultData = Marshal.AllocHGlobal(inSize);
                        returnValue = RegQueryValueEx(hKey, inPropertyName, 0, ref rValueType, pResultData, ref inSize);

                        if (returnValue == 0)
                        {
                            switch (rValueType)
                            {
                                case RegistryValueKind.MultiString://REG_MULTI_SZ
                                    List<string> strs = new List<string>();
                                    IntPtr pCurrent = pResultData;
                                    string buf;
                                    // Each entry is read up to its terminating null, and the
                                    // pointer then moves past that null. The loop stops only after
                                    // reading an empty string, so the returned list always ends
                                    // with one empty entry. For example, "a\0bc\0\0" yields "a",
                                    // "bc", "".
                                    do
                                    {
                                        buf = Marshal.PtrToStringAnsi(pCurrent);

                                        strs.Add(buf);

                                        pCurrent = pCurrent + (buf.Length + 1);
                                    }
                                    while (buf.Length > 0);
                                    return strs;

                                case RegistryValueKind.ExpandString://REG_EXPAND_SZ
                                    return Marshal.PtrToStringAnsi(pResultData);

                                case RegistryValueKind.String://REG_SZ
                                    return Marshal.PtrToStringAnsi(pResultData);

                                case RegistryValueKind.DWord://REG_DWORD
                                    // Returned as a boxed int, so callers must cast to int, not
                                    // uint or long.
                                    return Marshal.ReadInt32(pResultData);

                                case RegistryValueKind.QWord://REG_QWORD
                                    // Returned as a boxed long.
                                    return Marshal.ReadInt64(pResultData);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleanup order does not matter here. The buffer and the key handle are
                // independent, and each is released only if it was actually obtained.
                if (pResultData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pResultData);
                }
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
            // Reached on open failure, on a query failure, on a zero size, or on a value type with
            // no case above. In all these cases the result is an empty string rather than null, so
            // callers cannot tell a missing value from an empty one.
            return String.Empty;
        }

        /// <summary>
        /// Writes a string registry value based on the destination (32 vs 64).
        /// </summary>
        /// <param name="inHive">The hive</param>
        /// <param name="inKeyName">The key name as a string</param>
        /// <param name="in32or64key">32 or 64bit destination</param>
        /// <param name="inPropertyName">The property as a string</param>
        /// <param name="inValue">The value to set as a string</param>
        /// <returns>true/false</returns>
        public static bool SetRegKey64(UIntPtr inHive, string inKeyName, RegSAM in32or64key, string inPropertyName, string inValue)
        {
            bool ret = false;
            UIntPtr hKey = UIntPtr.Zero;
            try
            {
                // Opens with only set-value rights plus the view flag. The key must already exist,
                // because RegOpenKeyEx does not create it, so a missing key makes this method
                // return false.
                if (RegOpenKeyEx(inHive, inKeyName, 0, (int)RegSAM.SetValue | (int)in32or64key, out hKey) == 0)
                {//0 means success
                    // The value is always written as REG_SZ, a string, whatever its content.
                    uint type = (uint)RegistryValueKind.String;
                    // The length counts the terminating null. For example, "abc" gives a size of
                    // 4.
                    uint dataSize = (uint)(inValue.Length + 1);//1=NULL char
                    if (RegSetValueEx(hKey, inPropertyName, 0, type, inValue, dataSize) == 0)
                        ret = true;
                }
            }
            finally
            {
                if (hKey != UIntPtr.Zero)
                {
                    RegCloseKey(hKey);
                }
            }
            return ret;
        }
    }
}
