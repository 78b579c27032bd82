/*
 * Works out when the system last booted, and keeps named timestamps as string values under the
 * product registry key. GetLastSearchDate, TrySaveLastSearchDate and TryDeleteLastSearchDate all
 * address the same value name through sLastDate. A value is written with DateTime.ToString and
 * read back with DateTime.Parse, both under the current culture. None of the registry methods lets
 * an exception escape.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MinervaEntities
{
    public static class LastTime
    {
        [DllImport("Kernel32.dll")]
        private extern static
        bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private extern static
        bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Uptime is read from the high-resolution performance counter. It is taken as ticks
        /// divided by ticks per second and subtracted from the current local time.
        /// </summary>
        public static DateTime GetLastBootTime()
        {
            long counter, freq;

            // Obtengo la frecuencia del contador de rendimiento de alta resolución
            if (!QueryPerformanceFrequency(out freq))
            {
                // DateTime.MinValue stands for an unknown boot time, the same marker the registry
                // reader uses.
                return DateTime.MinValue;
            }

            // Obtengo el contador de alta resolución.
            QueryPerformanceCounter(out counter);

            //Calculo el tiempo en segundos que lleva el sistema arrancado
            long tiempoEncendido = counter / freq;

            // Integer division truncates: counter 3,000,000,000 at frequency 10,000,000 gives 300
            // seconds, so the result is five minutes before now, with the fraction of a second
            // dropped.
            return DateTime.Now.AddSeconds(-tiempoEncendido);
        }

        public static DateTime GetLastSearchDate(string sLastDate)
        {
            try
            {
                // When the key is missing, OpenSubKey returns null and GetValue throws. The catch
                // turns that into MinValue, as it does for text DateTime.Parse rejects or a value
                // that isn't a string.
                using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey))
                {
                    string sLastTime = (string)minerva.GetValue(sLastDate);
                    if (!string.IsNullOrEmpty(sLastTime))
                    {
                        return DateTime.Parse(sLastTime);
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Stamps the value with the current local time.
        /// </summary>
        public static void TrySaveLastSearchDate(string sLastDate)
        {
            TrySaveLastSearchDate(sLastDate, DateTime.Now);
        }

        public static void TrySaveLastSearchDate(string sLastDate, DateTime time)
        {
            try
            {
                using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
                {
                    // time.ToString() is culture-formatted. GetLastSearchDate reads it back only
                    // under a culture that parses the same format.
                    minerva.SetValue(sLastDate, time.ToString(), RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
            }
        }


        public static void TryDeleteLastSearchDate(string sLastDate)
        {
            try
            {
                using (RegistryKey minerva = Registry.LocalMachine.OpenSubKey(Constants.MinervaRegKey, true))
                {
                    // DeleteValue throws when the value is absent. The exception is swallowed, so
                    // deleting an already-removed value changes nothing.
                    minerva.DeleteValue(sLastDate);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
