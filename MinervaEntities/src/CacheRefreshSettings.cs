/*
 * Maps a cache item's age to a refresh interval for three caches, each configured as an ordered
 * list of RateInfo age bands. GetGwRate, GetMwRate and GetUnkRate all delegate to GetRate, which
 * walks the bands and adds up their durations. ToString and Parse turn the whole configuration
 * into one string and back, splitting groups by '#', bands by '|', and days from minutes by ';',
 * so a ToString result parses back to the same bands.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace MinervaEntities
{
    /// <summary>
    /// Almacena los datos sobre los delays de refresco de cache
    /// </summary>
    [Serializable]
    public class CacheRefreshSettings
    {
        #region input
        /// <summary>
        /// Band order matters: GetRate treats the durations as consecutive, and the last entry is
        /// also the fallback for older items.
        /// </summary>
        public RateInfo[] GwRefreshRates;
        public RateInfo[] MwRefreshRates;
        public RateInfo[] UnkRefreshRates;

        public TimeSpan GetGwRate(TimeSpan cacheItemTime)
        {
            return GetRate(cacheItemTime, GwRefreshRates);
        }

        public TimeSpan GetMwRate(TimeSpan cacheItemTime)
        {
            return GetRate(cacheItemTime, MwRefreshRates);
        }

        public TimeSpan GetUnkRate(TimeSpan cacheItemTime)
        {
            return GetRate(cacheItemTime, UnkRefreshRates);
        }

        private TimeSpan GetRate(TimeSpan cacheItemTime, RateInfo[] rateList)
        {
            // A null or empty list throws instead of returning a rate.
            if (rateList == null || rateList.Length == 0)
            {
                throw new ArgumentException("La lista de intervalos de refresco no contiene ningún elemento, configuración corrupta.");
            }

            TimeSpan minAge = TimeSpan.Zero;

            // Example with bands 7;30|21;120|0;1440: the running thresholds are 7, 28 and 28 days,
            // so a 3-day item gets 30 minutes, a 10-day item gets 120, and a 40-day item passes
            // every band and gets the last rate, 1440. A final 0-day band never matches in the
            // loop and is reached only through the fallback.
            foreach (RateInfo rateItem in rateList)
            {
                minAge += new TimeSpan(rateItem.DurationDays, 0, 0, 0);

                // Strict comparison: an item exactly 7 days old moves on to the next band.
                if (cacheItemTime < minAge)
                {
                    return new TimeSpan(0, rateItem.RateMinutes, 0);
                }
            }

            //si ha llegado aquí significa que la caché de ficheros es muy antigua, 
            //nos basaremos en el último intervalo para darle una refrescada
            return new TimeSpan(0, rateList[rateList.Length - 1].RateMinutes, 0);
        }
        #endregion

        #region serialization

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Example: one band 7;30 in each group gives "7;30#7;30#7;30"; a null array makes
            // GetCollectionConfigString throw.
            sb.Append(GetCollectionConfigString(GwRefreshRates));
            sb.Append('#');
            sb.Append(GetCollectionConfigString(MwRefreshRates));
            sb.Append('#');
            sb.Append(GetCollectionConfigString(UnkRefreshRates));
            return sb.ToString();
        }

        /// <summary>
        /// Retorna el string correspondiente a la configuración como string, 
        /// usa ';' como separador entre duración y refreshRate y '|' como separador entre intervalos
        /// </summary>
        private string GetCollectionConfigString(RateInfo[] collection)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < collection.Length; i++)
            {
                sb.Append(string.Format("{0};{1}", collection[i].DurationDays, collection[i].RateMinutes));
                if (i < collection.Length - 1)
                    sb.Append('|');
            }

            return sb.ToString();
        }

        public static CacheRefreshSettings Parse(string config)
        {
            // The string must contain exactly two '#'; more or fewer groups throw before any band
            // is parsed. A null config fails here, outside the wrapping try.
            string[] configPieces = config.Split('#');

            if (configPieces.Length != 3)
            {
                throw new Exception("Configuración de refresco de caches malformada");
            }

            CacheRefreshSettings refreshSettings;
            try
            {
                refreshSettings = new CacheRefreshSettings();
                refreshSettings.GwRefreshRates = ParseCollectionConfigString(configPieces[0]);
                refreshSettings.MwRefreshRates = ParseCollectionConfigString(configPieces[1]);
                refreshSettings.UnkRefreshRates = ParseCollectionConfigString(configPieces[2]);
            }
            catch (Exception e)
            {
                throw new Exception("Configuración de refresco de caché malformada.", e);
            }

            return refreshSettings;
        }

        private static RateInfo[] ParseCollectionConfigString(string config)
        {
            // An empty group still splits into one empty item, which fails the two-piece check, so
            // every group needs at least one band.
            string[] collectionConfigItems = config.Split('|');
            RateInfo[] collection = new RateInfo[collectionConfigItems.Length];

            for (int i = 0; i < collection.Length; i++)
            {
                string[] refreshRatePieces = collectionConfigItems[i].Split(';');
                
                if (refreshRatePieces.Length != 2)
                {
                    throw new Exception("Uno de los elementos del array de RefreshRates no tiene las 2 propiedades definidas.");
                }

                collection[i] = new RateInfo();
                collection[i].DurationDays = int.Parse(refreshRatePieces[0]);
                collection[i].RateMinutes = int.Parse(refreshRatePieces[1]);
            }

            return collection;
        }
        #endregion

        /// <summary>
        /// Define la clase que comtendrá la configuración de cada RefreshRate de cada tipo de caché.
        /// </summary>
        [Serializable]
        public class RateInfo
        {
            /// <summary>
            /// Length of the band in days, added to the running threshold in GetRate.
            /// </summary>
            public int DurationDays;
            /// <summary>
            /// Refresh interval in minutes returned for items that fall inside the band.
            /// </summary>
            public int RateMinutes;
        }
    }
}
