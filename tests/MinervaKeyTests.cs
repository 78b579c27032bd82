using System;
using Microsoft.Win32;
using MinervaEntities;

namespace Security.Tests
{
    /// <summary>
    /// Creates the agent's registry key, as the installer does, and removes it and all below it
    /// after each test.
    /// </summary>
    public abstract class MinervaKeyTests : IDisposable
    {
        protected MinervaKeyTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.MinervaRegKey, false);
            Registry.LocalMachine.CreateSubKey(Constants.MinervaRegKey).Close();
        }

        public virtual void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.MinervaRegKey, false);
        }

        /// <summary>
        /// A value of the Minerva key or of its subkey, read through a key opened anew.
        /// </summary>
        protected static object Value(string name, string subKey = "")
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey + subKey))
                return key == null ? null : key.GetValue(name);
        }

        protected static void SetValue(string name, object value, string subKey = "")
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.MinervaRegKey + subKey))
                key.SetValue(name, value);
        }
    }
}
