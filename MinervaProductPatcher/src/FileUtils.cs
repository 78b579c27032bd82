/*
 * Removes files and directory trees on Windows, falling back to scheduling removal at the next
 * reboot when an immediate delete fails. DeleteDirectorySilent recurses depth first and deletes
 * each file through TryDeleteFileWithRetries. A file that still resists is renamed to a random
 * name in the same folder, and the new name is registered with kernel32 MoveFileEx using the
 * delay-until-reboot flag. DeleteFileSilent applies the same rename-and-schedule fallback to a
 * single file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;


namespace MinervaProductPatcher
{
    class FileUtils
    {
        public static void DeleteDirectorySilent(string path, int numRetries, bool DeleteOnRebootIfFail)
        {
            // Subdirectories are emptied and removed first, because a non-recursive
            // Directory.Delete fails on a folder that still has entries.
            foreach (var dir in Directory.GetDirectories(path))
            {
                DeleteDirectorySilent(dir, numRetries, DeleteOnRebootIfFail);
            }
            foreach (var FileToDel in Directory.GetFiles(path))
            {
                
                if (!TryDeleteFileWithRetries(FileToDel, numRetries))
                {
                    // Without reboot fallback, a file that survives every retry aborts the whole
                    // call with an exception, leaving the remaining files and folders in place.
                    if (DeleteOnRebootIfFail)
                    {
                        // The random name is in the same directory, so the move is a rename on the
                        // same volume, and the original file name is freed right away.
                        string tempNameFile = Path.Combine(Path.GetDirectoryName(FileToDel), Path.GetRandomFileName());
                        try
                        {
                            File.Move(FileToDel, tempNameFile);
                            // A null new name with DelayUntilReboot registers the renamed path for
                            // deletion at the next restart; a false return is only traced.
                            if (!NativeMethods.MoveFileEx(tempNameFile, null, MoveFileFlags.DelayUntilReboot))
                            {
                                Trace.WriteLine("MoveFileEXFailed on " + FileToDel);                               
                            }

                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Fallo el move: " + ex.Message);

                        }



                    }
                    else
                        throw new Exception("Could not delete: " + FileToDel);
                }
                
            }
            try
            {
                // A folder still holding renamed, reboot-scheduled files fails here, so with
                // DeleteOnRebootIfFail set the folder itself is scheduled; any failure is
                // swallowed.
                Directory.Delete(path);
            }
            catch
            {
                if (DeleteOnRebootIfFail)
                    NativeMethods.MoveFileEx(path, null, MoveFileFlags.DelayUntilReboot);
                // continue no matter what!!                    
            }
        }
        /// <summary>
        /// Returns true when the file is absent, deleted, or renamed and scheduled, even if
        /// MoveFileEx returned false; it returns false only when the rename or scheduling throws.
        /// </summary>
        public static bool DeleteFileSilent(string fileToDelete)
        {
            try
            {
                if (File.Exists(fileToDelete))
                    File.Delete(fileToDelete);
            }
            catch
            {
                // delete on reboot!!
                string tempNameFile = Path.Combine(Path.GetDirectoryName(fileToDelete), Path.GetRandomFileName());
                try
                {
                    File.Move(fileToDelete, tempNameFile);
                    if (!NativeMethods.MoveFileEx(tempNameFile, null, MoveFileFlags.DelayUntilReboot))
                    {
                        Trace.WriteLine("MoveFileEXFailed on " + fileToDelete);
                    }

                }
                catch (Exception ex)
                {
                    Trace.WriteLine("DeleteFileSilent: Fallo el MoveFileEx: " + ex.Message);
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Deletes a file from the local filesystem
        /// </summary>
        /// <param name="file">the full path of the file to be deleted</param>
        /// <param name="numRetries">Number of retries to make.</param>  
        /// <returns>true on success</returns>
        public static bool TryDeleteFileWithRetries(String file, int numRetries)
        {
            // Each pass makes one attempt, so numRetries is the total number of tries: 3 gives
            // three tries with two 2-second waits, and 0 or 1 gives one try.
            do
            {
                try
                {
                    File.Delete(file);
                    return true;
                }
                catch
                {
                    numRetries = numRetries - 1;
                    if (numRetries > 0)
                    {
                        //Somtimes to release a file there
                        //is a need to wait a little so keep
                        //the compu busy for a little while.
                        Thread.Sleep(2000);
                    }

                    Trace.WriteLine(String.Format("Retires leff ({0}): Could not delete {1}", numRetries, file));
                }

            } while (numRetries > 0);

            return false;
        }

#region Native Methods

        /// <summary>
        /// SetLastError lets callers read the Win32 error with Marshal.GetLastWin32Error after
        /// MoveFileEx returns false.
        /// </summary>
        public static class NativeMethods
        {
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName,
                MoveFileFlags dwFlags);

        }


#endregion
    }
}
