/*
 * Keeps a size-limited cache of NOPE items keyed by their Sign byte arrays, trims it when the base
 * list signals its limit, and stores it in a binary file. The constructor starts a thread that
 * saves the cache every hour and once more when End signals it to stop. Those saves write nothing
 * until LoadFromDisk has recorded the file name. Saving copies each lock-protected item into a
 * plain serializable item and first keeps the previous file as a .bak copy. Loading reads the main
 * file and falls back to that copy when the main one is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Threading;
using MinervaEntities;


namespace MinervaCache
{
    /// <summary>
    /// NOPEs cache management.
    /// </summary>
    public class ClassificationsNOPECache : PopularityListRWL<Byte[], MinervaNOPEItemRWL>
    {
        /// <summary>
        /// Set only by LoadFromDisk; while it is null, the hourly save in BackupThreadProc writes
        /// nothing.
        /// </summary>
        string CacheFileName;
        /// <summary>
        /// Set by End to wake the backup thread early and end its loop.
        /// </summary>
        ManualResetEvent stopEvent = new ManualResetEvent(false);
        Thread BackupThread;

        public string PathLocalCache { get; private set; }

        private void CacheMax()
        {
         

            List<Byte[]> keysToDelete = new List<Byte[]>();

            // Number of items above 80% of the limit: with Count 101 and maxPoolSize 100 this is
            // (10100 - 8000) / 100 = 21.
            Int32 numberOfItemsToDelete = (100 * this.Count - 80 * this.maxPoolSize) / 100;
   
            // Keys are gathered first and removed afterwards so the collection is not changed
            // while it is enumerated. The check after each Add stops once one more key than the
            // computed number is held: 22 keys in the example, and at least one whenever the cache
            // has items.
            foreach (MinervaNOPEItemRWL item in this.GetValueEnumerator())
            {
                keysToDelete.Add(item.Sign);

                if (keysToDelete.Count > numberOfItemsToDelete)
                    break;
            }

            if (keysToDelete.Count > 0)
            {
                foreach (Byte[] key in keysToDelete)
                {
                    this.Remove(key);
                }
            }


        }


        private void BackupThreadProc()
        {
            Boolean receivedStop;
            do
            {
          
                // Returns true when End sets the event and false after an hour; either way the
                // save below runs, so stopping also performs one last save before the loop ends.
                receivedStop = stopEvent.WaitOne(3600*1000,false);
                try
                {
                    this.SaveToDisk(this.CacheFileName);
                }
                catch (Exception ex)
                {
                    // A failed save is logged and the next hour's save tries again; only the stop
                    // event ends the thread.
                    this.MinervaEventLog.WriteEvent("Cache backup failed: " + ex.Message, EventLogEntryType.Warning);
                }
            } while (!receivedStop);

            
        }

        MinervaEntities.MinervaEventLogger MinervaEventLog;

        /// <summary>
        /// It initializes the object.
        /// </summary>
        /// <param name="maxPoolSize">Maximum cache size.</param>
        public ClassificationsNOPECache(Int32 maxPoolSize)
        {
            if (maxPoolSize <= 0)
                throw new ArgumentException("PopularityListRWL objects must have a count limit greater than zero");

            this.MinervaEventLog = new MinervaEventLogger("Application", "Minerva Cache NOPE");
            // Byte[] keys compare by reference by default, so lookups by Sign depend on this
            // comparer.
            this.dic = new Dictionary<byte[], MinervaNOPEItemRWL>(new ByteArrayComparer());
            this.maxPoolSize = maxPoolSize;
            // CacheMax runs whenever the base list raises OnPopularityMax.
            this.OnPopularityMax += CacheMax;
            stopEvent.Reset();
            this.BackupThread = new Thread(BackupThreadProc);
            this.BackupThread.Name = "ClassificationsNOPECache.CacheBakupThread";
            // A new Thread is a foreground thread, so it keeps the process alive until End stops
            // it.
            this.BackupThread.Start();

        }

        /// <summary>
        /// Releases all resources and destroy the object.
        /// </summary>
        public void End()
        {
            if (this.stopEvent != null)
                this.stopEvent.Set();

            // Join waits for the final save, and the logger is disposed only afterwards so that
            // save can still log a failure.
            if (this.BackupThread != null)
                this.BackupThread.Join();
            MinervaEventLog.Dispose();
        }

        /// <summary>
        /// It saves the NOPEs cache to disk.
        /// </summary>
        /// <param name="file">Path.</param>
        public void SaveToDisk(string file)
        {
            if (file != null)
            {
                try
                {
                    // Keeps the previous save as .bak before it is overwritten; a failure, such as
                    // there being no file on the first save, is ignored.
                    System.IO.File.Copy(file, file + ".bak", true);
                }
                catch
                {
                    //Ignorar excepción. No se ha podido crear el fichero de backup
                }
                List<MinervaNOPEItem> Lista = new List<MinervaNOPEItem>();
                MinervaNOPEItem itNOPE;

                foreach (MinervaNOPEItemRWL itRWL in this.GetValueEnumerator())
                {
                    try
                    {
                        // Each item is copied under its reader lock into a plain MinervaNOPEItem;
                        // an item whose copy throws is left out of the saved list.
                        itRWL.AcquireReaderLock();
                        itNOPE = new MinervaNOPEItem();

                        itNOPE.Sign = itRWL.Sign;
                        itNOPE.Type = itRWL.Type;
                        itNOPE.bFromOutside = itRWL.bFromOutside;

                        Lista.Add(itNOPE);

                    }
                    catch (Exception)
                    { 
                        //Si ha fallado no lo almacenamos en el disco.
                    }
                    finally
                    {
                        itRWL.ReleaseReaderLock();

                    }

                }

                BinaryFormatter formatter = new BinaryFormatter();
                // FileMode.Create truncates an existing file, which is why the .bak copy is made
                // first.
                using (System.IO.FileStream myStream = new System.IO.FileStream(file, System.IO.FileMode.Create))
                {
                    formatter.Serialize(myStream, Lista);
                    myStream.Close();
                }

         


            }
        }

        private Boolean PrivLoadFromDisk(string file)
        {

            Boolean bretval = false;

            // Returns false for a missing file or one that does not deserialize; a list that
            // loads, even an empty one, gives true. Errors opening the file or adding items are
            // not caught here.
            if (System.IO.File.Exists(file))
            {
                using (System.IO.Stream pristream = System.IO.File.Open(file, System.IO.FileMode.Open))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Only the types of a saved item list are built; any other type in the file is refused.
                    formatter.Binder = new PelviLor.ExpectedTypesBinder(typeof(List<MinervaNOPEItem>));
                    List<MinervaNOPEItem> Lista = null;

                    try
                    {
                       Lista = (List<MinervaNOPEItem>)formatter.Deserialize(pristream);
                    }
                    catch (Exception ex)
                    {
                        this.MinervaEventLog.WriteEventDoTrazas("Deserialize exception: " + ex.Message + ex.StackTrace, EventLogEntryType.Information);
                        Lista = null;//Salta si no coincide el formato.
                    }

                    if (Lista != null)
                    {
                        bretval = true;
                        // Items are added in the saved order, least recently added first, so the
                        // trim still drops the oldest after a load.
                        for (Int32 i = 0; i < Lista.Count; i++)
                        {
                            MinervaNOPEItemRWL itNOPE = new MinervaNOPEItemRWL(Lista[i]);
                            this.Add(itNOPE.Sign, itNOPE);
                        }

                        if (MinervaEventLog.DoTrazas)
                            Trace.WriteLine(String.Format("Numero de elementos totales en caché NOPE (numero total={0})", Lista.Count));


                    }
                }
            }

            return bretval;
        }

        /// <summary>
        /// It loads the NOPEs cache from disk.
        /// </summary>
        /// <param name="file">Path.</param>
        /// <returns>True if the load operation was successful; otherwise false.</returns>
        public Boolean LoadFromDisk(string file)
        {
            Boolean bretval = false;
            // Recording the name here is what lets the backup thread start saving, even when
            // neither file loads.
            this.CacheFileName = file;

            
            bretval = this.PrivLoadFromDisk(file);
            // The .bak copy is read only when the main file is missing or does not deserialize.
            if(!bretval) bretval = this.PrivLoadFromDisk(file + ".bak");

            

            return bretval;
        }

        /// <summary>
        /// These helpers key the item by its Sign and pass it on to the base list's methods.
        /// </summary>
        public void Add(MinervaNOPEItemRWL itRWL)
        {

            this.Add(itRWL.Sign, itRWL);
        }

        public Boolean Contains(MinervaItemRWL itRWL)
        {

            return this.ContainsKey(itRWL.Sign);
        }

        public void Remove(MinervaItemRWL itRWL)
        {
            
            this.Remove(itRWL.Sign);
        }

      

    }
}
